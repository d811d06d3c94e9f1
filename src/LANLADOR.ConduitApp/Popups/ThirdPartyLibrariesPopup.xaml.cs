/*
 * Code-behind for a popup listing third-party libraries: it builds its own view model as the
 * binding context, and when a list row is selected it clears the selection and runs that row's tap
 * command.
 */
using LANLADOR.ConduitApp.ViewModels.ControlsViewModels;
using LANLADOR.ConduitApp.ViewModels.PopupViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LANLADOR.ConduitApp.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ThirdPartyLibrariesPopup
    {
        private readonly ThirdPartyLibrariesPopupViewModel ViewModel;

        public ThirdPartyLibrariesPopup()
        {
            InitializeComponent();
            ViewModel = new ThirdPartyLibrariesPopupViewModel();
            BindingContext = ViewModel;
        }

        private void LibraryTapped(object sender, SelectedItemChangedEventArgs e)
        {
            // Setting the selection to null lets the same row be tapped again; it also re-raises
            // this handler with a null item, which this type check skips.
            if (e.SelectedItem is ListViewItemViewModel item)
            {
                (sender as ListView).SelectedItem = null;
                item.OnTap.Execute(item);
            }
        }
    }
}
