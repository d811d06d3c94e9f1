/*
 * View model for a page that shows one URL in a web view. The page forwards the web view's
 * Navigating and Navigated events so IsBusy is set while a load is in progress. On Timeout it
 * shows a failure toast and pops the page off the navigation stack.
 */
using LANLADOR.AppKit.Core.Resources;

using LANLADOR.ConduitApp.ViewModels.Base;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace LANLADOR.ConduitApp.ViewModels.PageViewModels
{
    public class WebViewPageViewModel : BasePageViewModel
    {
        #region Constructors

        private string uRL;

        public WebViewPageViewModel(string url)
        {
            Logger.PageOpened($"The WebViewPage was opened with the following URL\"{url}\"");
            // The backing field is assigned directly, so no change event is raised during
            // construction.
            uRL = url;
        }

        #endregion Constructors

        #region Properties

        public string URL
        {
            get { return uRL; }
            set
            {
                uRL = value;
                OnPropertyChanged(nameof(URL));
            }
        }

        #endregion Properties

        #region Methods

        public void Navigated()
        {
            Logger.Information("The webview page Navigated event fired", null, nameof(Navigated));

            // Navigated clears the busy state that Navigating set, so the indicator shows only
            // while a load is in progress.
            IsBusy = false;
        }

        public void Navigating()
        {
            Logger.Information("The webview page Navigating event fired", null, nameof(Navigating));

            IsBusy = true;
        }

        public async void Timeout()
        {
            Logger.Information("The webview page Timeout event fired", null, nameof(Timeout));

            // The toast is shown first, then the page is popped, so the message is still visible
            // after the user is sent back.
            ToastNotificationService.NotifyFail(Translations.FailedToDisplayPDFAreYouConnectedToTheInternet);
            await NavigationService.Pop(true);
        }

        #endregion Methods
    }
}
