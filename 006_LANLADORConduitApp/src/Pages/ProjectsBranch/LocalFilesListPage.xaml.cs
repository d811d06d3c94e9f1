using Microsoft.AppCenter.Crashes;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using LANLADOR.ConduitApp.Classes;
using LANLADOR.ConduitApp.Pages.Bases;
using LANLADOR.ConduitApp.ViewModels.PageViewModels.ProjectsBranch;
using LANLADOR.ConduitApp.ViewModels.ControlsViewModels;

namespace LANLADOR.ConduitApp.Pages.ProjectsBranch
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LocalFilesListPage : BasePage
    {
        #region -- Private fields                    --

        private readonly LocalFilesListPageViewModel ViewModel;

        #endregion

        #region -- Constructors                --

        public LocalFilesListPage() : base(true)
        {
            InitializeComponent();

            ViewModel = new LocalFilesListPageViewModel();

            // The view model is created before binding so the bindings read from it straight away.
            this.BindingContext = ViewModel;
        }

        /// <summary>
        /// Lists the contents of the given folder; the parameterless constructor lists the top
        /// level.
        /// </summary>
        public LocalFilesListPage(Folder folder) : base(true)
        {
            InitializeComponent();

            ViewModel = new LocalFilesListPageViewModel(folder);

            this.BindingContext = ViewModel;
        }
        #endregion

        #region -- Event handlers                --

        private void ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if ((sender as ListView).SelectedItem != null)
            {
                // Items that are not ListViewItemViewModel are left selected and run nothing.
                ListViewItemViewModel itemVM = (sender as ListView).SelectedItem as ListViewItemViewModel;

                if (itemVM != null)
                {
                    (sender as ListView).SelectedItem = null;
                    // Selection is cleared before running the action, so the same entry can be
                    // tapped again, and the handler re-entered by this reset finds a null
                    // SelectedItem and does nothing.
                    itemVM.OnTap?.Execute(itemVM);
                }
            }
        }
        #endregion
    }
}
