using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using LANLADOR.ConduitApp.Pages.Bases;

namespace LANLADOR.ConduitApp.Pages.ProjectsBranch {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LocalFilesListPage : BasePage {
    }
}
