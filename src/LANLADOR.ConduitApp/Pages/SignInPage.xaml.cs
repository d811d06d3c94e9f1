/*
 * Builds the page's XAML controls and binds them to a view model it owns, titled "Login".
 */
namespace LANLADOR.ConduitApp.Pages
{
    using LANLADOR.ConduitApp.Pages.Bases;
    using LANLADOR.ConduitApp.Resources;
    using LANLADOR.ConduitApp.ViewModels.PageViewModels;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class SignInPage : BasePage
    {
        /// <summary>
        /// Field initializers run before the constructor body, so this exists before it becomes the
        /// binding context.
        /// </summary>
        private readonly SignInPageViewModel ViewModel = new SignInPageViewModel ()
        {
            Title = "Login"
        };

        public SignInPage () : base (true)
        {
            this.InitializeComponent ();
            this.BindingContext = this.ViewModel;
        }
    }
}
