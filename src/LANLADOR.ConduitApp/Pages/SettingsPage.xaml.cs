/*
 * Builds the settings page's XAML content, then binds it to a new view model titled with the
 * translated settings text.
 */
using LANLADOR.AppKit.Core.Resources;
using LANLADOR.ConduitApp.ViewModels.PageViewModels;
using Xamarin.Forms.Xaml;

namespace LANLADOR.ConduitApp.Pages
{
    /// <inheritdoc />
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsPage
    {
        #region Properties
        private readonly SettingsPageViewModel ViewModel;

        #endregion

        /// <inheritdoc />
        public SettingsPage() : base(true)
        {
            this.InitializeComponent();

            this.ViewModel = new SettingsPageViewModel
            {
                Title = Translations.SettingsPage_Settings
            };
            // XAML bindings on this page resolve against this view model instance.
            this.BindingContext = this.ViewModel;
        }
    }
}
