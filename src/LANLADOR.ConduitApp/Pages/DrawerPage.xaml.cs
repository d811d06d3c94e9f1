using LANLADOR.ConduitApp.ViewModels.PageViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LANLADOR.ConduitApp.Pages
{
    /// <summary>
    /// The drawer: one DrawerRowView per entry of the view model's menu.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DrawerPage : ContentPage
    {
        public DrawerPage()
        {
            InitializeComponent();
            BindingContext = new DrawerPageViewModel();
        }
    }
}
