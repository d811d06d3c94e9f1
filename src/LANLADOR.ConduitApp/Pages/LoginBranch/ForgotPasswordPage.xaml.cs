/*
 * A Xamarin.Forms password-reset page that builds its XAML layout, then binds it to its own view
 * model titled "Reset Password".
 */
using LANLADOR.ConduitApp.Pages.Bases;
using LANLADOR.ConduitApp.Resources;
using LANLADOR.ConduitApp.ViewModels.PageViewModels.LoginBranch;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LANLADOR.ConduitApp.Pages.LoginBranch
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ForgotPasswordPage : BasePage
    {
        private readonly ForgotPasswordPageViewModel ViewModel = new ForgotPasswordPageViewModel { Title = "Reset Password" };
        public ForgotPasswordPage() : base(true)
        {
            InitializeComponent();
            // The page's XAML bindings resolve against this view model, which the page owns for
            // its whole lifetime.
            BindingContext = ViewModel;

        }
    }
}
