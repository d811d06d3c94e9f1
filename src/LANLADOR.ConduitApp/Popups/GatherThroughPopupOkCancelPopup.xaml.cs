/*
 * Code-behind for a compiled XAML popup that builds a view model from the message, title, hint and
 * starting text, then makes it the binding context for the markup.
 */
using LANLADOR.ConduitApp.ViewModels.PopupViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LANLADOR.ConduitApp.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GatherThroughPopupOkCancelPopup
    {
        private readonly GatherThroughPopupOkCancelPopupViewModel ViewModel;

        public GatherThroughPopupOkCancelPopup(string message, string title, string HintText, string StartingText)
        {
            this.InitializeComponent();

            ViewModel = new GatherThroughPopupOkCancelPopupViewModel(message, title, HintText, StartingText);
            // Set after InitializeComponent, so the bindings that markup declares resolve against
            // this view model.
            BindingContext = ViewModel;
        }
    }
}
