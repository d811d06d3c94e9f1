/*
 * Page that binds a view model it creates and clears each list selection as soon as it is made.
 */
using LANLADOR.ConduitApp.Pages.Bases;
using LANLADOR.ConduitApp.ViewModels.PageViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LANLADOR.ConduitApp.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BluetoothDevicesPage : BasePage
    {
        private readonly BluetoothDevicesPageViewModel ViewModel = new BluetoothDevicesPageViewModel();
        public BluetoothDevicesPage() : base(true)
        {
            InitializeComponent();
            // XAML bindings on this page resolve against the view model instance the page owns.
            BindingContext = ViewModel;
        }
        
        /// <summary>
        /// Clearing SelectedItem keeps rows unhighlighted and lets the same row be selected again.
        /// </summary>
        private void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
           
            ((ListView)sender).SelectedItem = null;
        }
    }
}
