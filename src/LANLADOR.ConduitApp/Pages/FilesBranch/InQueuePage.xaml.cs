/*
 * Code-behind for a Xamarin.Forms page whose constructors create an InQueuePageViewModel,
 * optionally for a folder, and bind it; tapping a list row runs that row's OnTap command.
 */
using LANLADOR.ConduitApp.ViewModels.ControlsViewModels;
using LANLADOR.ConduitApp.ViewModels.PageViewModels.FilesBranch;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LANLADOR.ConduitApp.Pages.FilesBranch
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InQueuePage : Bases.BasePage
    {
        InQueuePageViewModel ViewModel;

        public InQueuePage() : base(true)
        {
            InitializeComponent();

            ViewModel = new InQueuePageViewModel();
            BindingContext = ViewModel;
        }

        public InQueuePage(Classes.Folder folder) : base(true)
        {
            InitializeComponent();

            ViewModel = new InQueuePageViewModel(folder);
            BindingContext = ViewModel;
        }

        private void ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if ((sender as ListView).SelectedItem != null)
            {
                // Clearing the selection first lets the same row be tapped again; the clear
                // re-raises ItemSelected with a null item, which the outer check ignores.
                if ((sender as ListView).SelectedItem is ListViewItemViewModel listItem)
                {
                    (sender as ListView).SelectedItem = null;

                    // If OnTap is unset, the tap only clears the selection.
                    listItem.OnTap?.Execute(listItem);
                }
            }
        }
    }
}
