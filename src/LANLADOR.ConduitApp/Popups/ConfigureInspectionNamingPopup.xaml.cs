/*
 * Sets up a popup whose XAML is compiled at build time, creating a fresh view model for each
 * instance and binding the view to it.
 */
using LANLADOR.ConduitApp.Pages.Bases;
using LANLADOR.ConduitApp.ViewModels.PopupViewModels;
using LANLADOR.ConduitApp.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LANLADOR.ConduitApp.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConfigureInspectionNamingPopup : BasePopup
    {
        private readonly ConfigureInspectionNamingPopupViewModel ViewModel = null;

        public ConfigureInspectionNamingPopup()
        {
            InitializeComponent();
            ViewModel = new ConfigureInspectionNamingPopupViewModel();
            // The bindings declared in the XAML resolve against this view model only once it is
            // assigned here, after InitializeComponent has built the view.
            this.BindingContext = ViewModel;
            HasKeyboardOffset = true;
            HasSystemPadding = false;
        }
    }
}
