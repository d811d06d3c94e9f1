using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using LANLADOR.ConduitApp.ViewModels.PageViewModels.FilesBranch;
using LANLADOR.ConduitApp.Pages.Bases;
using LANLADOR.ConduitApp.Classes;


namespace LANLADOR.ConduitApp.Pages.FilesBranch
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class InspectionViewPage : BasePage
	{
		/// <summary>
		/// Kept as a field so the page holds the view model it binds to.
		/// </summary>
		private readonly InspectionViewPageViewModel ViewModel;

		/// <summary>
		///		Configure and display data for an inspection item.
		/// </summary>
		public InspectionViewPage(InspectionItem item)
			: base(true)
		{
			// InitializeComponent must run first so the XAML-declared elements exist before the
			// binding context is set and their bindings resolve against the view model.
			InitializeComponent();

			// set up view model with needed data
			this.ViewModel = new InspectionViewPageViewModel(item);

			// set up the default data context
			this.BindingContext = ViewModel;
		}

	}
}
