/*
 * Sign-up page with a visible navigation bar, whose compiled XAML binds to a view model created
 * with the page and titled "Sign Up".
 */
using LANLADOR.ConduitApp.ViewModels.PageViewModels.LoginBranch;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LANLADOR.ConduitApp.Pages.LoginBranch
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SignUpPage : Bases.BasePage
    {
        /// <summary>
        /// Field initializers run before the constructor body, so this view model already exists
        /// when the constructor assigns it as the binding context.
        /// </summary>
        private readonly SignUpPageViewModel ViewModel = new SignUpPageViewModel()
        {
            Title = "Sign Up"
        };

        public SignUpPage() : base(isNavigationBarVisible: true)
        {
            InitializeComponent();
            BindingContext = ViewModel;
        }
    }
}
