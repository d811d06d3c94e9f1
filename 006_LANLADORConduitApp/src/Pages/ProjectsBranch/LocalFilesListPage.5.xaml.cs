using LANLADOR.ConduitApp.Pages.Bases;
using Xamarin.Forms;

namespace LANLADOR.ConduitApp.Pages.ProjectsBranch
{
    public partial class LocalFilesListPage : BasePage
    {
    }
}
