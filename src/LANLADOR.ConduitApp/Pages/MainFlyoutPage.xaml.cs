/*
 * Builds the app's flyout shell, whose detail pane is a navigation stack starting at the upload
 * page, with bar colors taken from shared color resources.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using LANLADOR.ConduitApp.Resources;

namespace LANLADOR.ConduitApp.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainFlyoutPage : FlyoutPage
    {
        public MainFlyoutPage()
        {
            // Loads the compiled XAML before the code assigns Detail.
            this.InitializeComponent();
            this.Detail = new NavigationPage(new UploadPage())
            {
                BarBackgroundColor = ColorResources.LANLADORBlueColor,
                BarTextColor = ColorResources.LANLADORBlueTextColor,
            };
        }
    }
}
