/*
 * A popup page with no logic of its own; its content comes from compiled XAML.
 */
using Rg.Plugins.Popup.Pages;

using Xamarin.Forms.Xaml;

namespace LANLADOR.ConduitApp.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PleaseWaitPopup : PopupPage
    {
        public PleaseWaitPopup()
        {
            // Builds the content declared in the page's XAML.
            InitializeComponent();
        }
    }
}
