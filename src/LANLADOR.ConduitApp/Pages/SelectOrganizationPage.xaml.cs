/*
 * Shows a list of organizations bound to its own view model, hands a tapped item to that item's
 * OnTap command, and turns the slide-out drawer back on once the page is detached.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using LANLADOR.ConduitApp.Pages.Bases;
using LANLADOR.ConduitApp.ViewModels.PageViewModels;
using LANLADOR.ConduitApp.ViewModels.ControlsViewModels;

namespace LANLADOR.ConduitApp.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectOrganizationPage : BasePage
    {
        readonly SelectOrganizationPageViewModel ViewModel = new SelectOrganizationPageViewModel();

        public SelectOrganizationPage() : base(true)
        {
            InitializeComponent();                 
            BindingContext = ViewModel;
        }

        protected override void OnParentSet()
        {
            //setup slide out drawer
            base.OnParentSet();
            // A null Parent means the page has just been removed from its parent.
            if (Parent == null)
            {
                ViewModel.NavigationService.SetSlideOutDrawerEnabled(true);
            }
        }

        void OrgSelected(Object sender, SelectedItemChangedEventArgs e)
        {
            ListView listview = sender as ListView;

            IOrganizationListViewItemViewModel vm = listview.SelectedItem as IOrganizationListViewItemViewModel;

            // Setting SelectedItem to null below fires this handler again with no selection; this
            // check makes that second call do nothing.
            if (vm != null)
            {
                //deselect item
                (sender as ListView).SelectedItem = null;
                // Clearing the selection first lets the same row be tapped again.
                vm.OnTap?.Execute(vm);
            }
        }
    }
}
