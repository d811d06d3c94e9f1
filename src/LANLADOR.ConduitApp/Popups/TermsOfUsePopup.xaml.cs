/*
 * Builds a popup from compiled XAML and binds its controls to a view model owned by that popup
 * instance.
 */
using LANLADOR.ConduitApp.Pages.Bases;
using LANLADOR.ConduitApp.ViewModels.PopupViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LANLADOR.ConduitApp.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TermsOfUsePopup : BasePopup
    {
		/// <summary>
		/// Field initializers run before the constructor body, so this view model exists before it
		/// is bound.
		/// </summary>
		private TermsOfUsePopupViewModel ViewModel = new TermsOfUsePopupViewModel();
		public TermsOfUsePopup()
        {
            InitializeComponent();
            BindingContext = ViewModel;
        }
	}
}
