/*
 * Shows a web view for a given URL and forwards its navigation events to a view model built from
 * that URL, which also serves as the page's binding context.
 */
using LANLADOR.ConduitApp.Pages.Bases;
using LANLADOR.ConduitApp.ViewModels.PageViewModels;
using NLog;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LANLADOR.ConduitApp.Pages {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WebViewPage : BasePage {
        public WebViewPageViewModel ViewModel;

        public WebViewPage(string URL) : base(true) {
            InitializeComponent();

            ViewModel = new WebViewPageViewModel(URL);
            BindingContext = ViewModel;
        }

        private void WebView_Navigated(object sender, WebNavigatedEventArgs e) {
            // Both Timeout and Failure are reported through the view model's Timeout; any other
            // result, including a cancelled navigation, counts as a finished navigation.
            if(e.Result == WebNavigationResult.Timeout || e.Result == WebNavigationResult.Failure) {
                ViewModel.Timeout();
            } else {
                ViewModel.Navigated();
            }
        }

        private void WebView_Navigating(object sender, WebNavigatingEventArgs e) {
            ViewModel.Navigating();
        }
    }
}
