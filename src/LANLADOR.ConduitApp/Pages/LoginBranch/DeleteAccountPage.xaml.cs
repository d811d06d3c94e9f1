/*
 * Xamarin.Forms page for account deletion: it creates its view model with a fixed title, loads the
 * compiled XAML, then binds that view model.
 */
using LANLADOR.ConduitApp.ViewModels.PageViewModels.LoginBranch;
using LANLADOR.ConduitApp.Pages.Bases;
using Xamarin.Forms.Xaml;

namespace LANLADOR.ConduitApp.Pages.LoginBranch
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeleteAccountPage : BasePage
    {
        readonly DeleteAccountPageViewModel ViewModel = new DeleteAccountPageViewModel { Title = "Delete Account" };

        public DeleteAccountPage() : base(true)
        {
            InitializeComponent();
            // XAML bindings resolve against this view model once it is set here.
            BindingContext = ViewModel;
        }
    }
}
