/*
 * Shows a local PDF in a web view, with a view model built from the file path as the binding
 * source and the view's navigation events passed on to it.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using LANLADOR.ConduitApp.ViewModels.PageViewModels;
using LANLADOR.ConduitApp.Resources;

namespace LANLADOR.ConduitApp.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LocalPDFViewerPage : LANLADOR.ConduitApp.Pages.Bases.BasePage
    {
        public LocalPDFViewerPageViewModel ViewModel;
        public LocalPDFViewerPage(string filepath):base(true)
        {
            InitializeComponent();

            ViewModel = new LocalPDFViewerPageViewModel(filepath);

            BindingContext = ViewModel;

        }

        private void PdfView_Navigated(object sender, WebNavigatedEventArgs e)
        {

            // Failure and Timeout go to FailedToView and skip Navigated, while Success and Cancel
            // both reach Navigated.
            if (e.Result == WebNavigationResult.Failure || e.Result == WebNavigationResult.Timeout)
            {
                ViewModel.FailedToView();

                return;
            }

            ViewModel.Navigated();

        }

        private void PdfView_Navigating(object sender, WebNavigatingEventArgs e)
        {

            // Called when each navigation starts, before the outcome is known.
            ViewModel.Navigating();

        }
    }
}
