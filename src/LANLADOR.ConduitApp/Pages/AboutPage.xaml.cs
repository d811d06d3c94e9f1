/*
 * Loads the page's compiled XAML, then binds it to a new view model whose title comes from a
 * translated settings string.
 */
using LANLADOR.ConduitApp.Resources;
using LANLADOR.ConduitApp.ViewModels.PageViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LANLADOR.ConduitApp.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AboutPage
    {
        private readonly AboutPageViewModel ViewModel;

        public AboutPage()
            : base(true)
        {
            InitializeComponent();
            this.ViewModel = new AboutPageViewModel
            {
                Title = AppKit.Core.Resources.Translations.SettingsPage_ABOUT
            };

            // Assigned last, so the bindings first read a view model whose title is already set.
            this.BindingContext = this.ViewModel;
        }
    }
}
