/*
 * Code-behind for the help page: the constructor creates a view model titled from the translations
 * and binds it, both list handlers clear the selection, and tapping a cell runs the command on
 * that cell's item.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using LANLADOR.AppKit.Core.Resources;
using LANLADOR.ConduitApp.ViewModels.PageViewModels;
using LANLADOR.ConduitApp.Classes;
using LANLADOR.ConduitApp.Pages.Bases;

namespace LANLADOR.ConduitApp.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class HelpPage : BasePage
	{
		private readonly HelpPageViewModel ViewModel;

		public HelpPage () : base (true)
		{
			InitializeComponent ();
			ViewModel = new HelpPageViewModel {
				Title = Translations.HelpPage_Help
			};
			BindingContext = ViewModel;
		}

		private void HelpList_ItemSelected (object sender, SelectedItemChangedEventArgs e)
		{
			var listView = (sender as ListView);
			// Clearing the selection stops the row staying highlighted, so the same row can be
			// tapped again.
			listView.SelectedItem = null;
		}

		private void ListView_ItemTapped (object sender, ItemTappedEventArgs e)
		{
			var listView = (sender as ListView);
			listView.SelectedItem = null;
		}

		private void ViewCell_Tapped (object sender, EventArgs e)
		{
			var viewCell = (sender as ViewCell);
			var helpItem = viewCell.BindingContext as HelpPageItem;
			// Items with no Tapped command do nothing when tapped; the tapped cell is passed as
			// the command parameter.
			helpItem.Tapped?.Execute (sender);
		}
	}
}
