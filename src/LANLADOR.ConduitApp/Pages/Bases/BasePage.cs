/*
 * Forwards the page's appearing and disappearing events to its binding context when that is a
 * BasePageViewModel: it sets OnPage, then calls the matching hook. A page with any other binding
 * context forwards nothing.
 */
using LANLADOR.ConduitApp.ViewModels.Base;
using Xamarin.Forms;

namespace LANLADOR.ConduitApp.Pages.Bases
{
    /// <summary>
    /// Page whose view model (its BindingContext) hears when the page appears and disappears.
    /// </summary>
    public class BasePage : ContentPage
    {
        public BasePage(bool isNavigationBarVisible)
        {
            NavigationPage.SetHasNavigationBar(this, isNavigationBarVisible);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (BindingContext is BasePageViewModel viewModel)
            {
                // OnPage is set before OnAppearing runs, so the hook already sees the page as
                // shown.
                viewModel.OnPage = true;
                viewModel.OnAppearing();
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            if (BindingContext is BasePageViewModel viewModel)
            {
                viewModel.OnPage = false;
                viewModel.OnDisappearing();
            }
        }
    }
}
