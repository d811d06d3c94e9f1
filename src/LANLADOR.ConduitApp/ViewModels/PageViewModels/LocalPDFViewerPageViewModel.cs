/*
 * Backs a page that shows a local PDF file. It holds the file path, sets IsBusy in Navigating and
 * clears it in Navigated, and on a failed view shows a failure toast and pops the page. The share
 * command passes the current path to FileService.
 */
using System;
using Xamarin.Forms;

using LANLADOR.ConduitApp.ViewModels.Base;

namespace LANLADOR.ConduitApp.ViewModels.PageViewModels
{
    public class LocalPDFViewerPageViewModel : BasePageViewModel
    {
        #region Constructors

        public LocalPDFViewerPageViewModel(string pDFPath)
        {
            this.Logger.PageOpened($"The Local PDF View Page was opened with the PDF Path \"{pDFPath}\"");
            // Assigning through the setter raises a change notification for the bound view.
            PDFPath = pDFPath;
            ShareTapped = new Command(OnShareTapped);
        }

        #endregion Constructors

        #region Properties

        public string PDFPath
        {
            get => pDFPath;
            set
            {
                pDFPath = value;
                OnPropertyChanged(nameof(PDFPath));
            }
        }
        public Command ShareTapped { get; set; }
        #endregion Properties
        #region Methods
        /// <summary>
        /// Declared async void, so callers cannot await the pop. The failure toast is raised before
        /// the page is removed.
        /// </summary>
        public async void FailedToView()
        {
            this.Logger.Warning("The Failed to view event on the local pdf view page was called. sending a notification");
            this.ToastNotificationService.NotifyFail(AppKit.Core.Resources.Translations.PDFFileCouldNotBeViewed);
            await NavigationService.Pop();
        }
        public void Navigated()
        {
            this.Logger.Information("The navigated event on the local pdf view page was called.");

            IsBusy = false;
        }
        public void Navigating()
        {
            this.Logger.Information("The Navigating event on the local pdf view page was called.");

            IsBusy = true;
        }
        private void OnShareTapped(object obj)
        {
            this.Logger.UserInteraction("The user tapped the share button.");
            // Shares whatever path is current, including one set after construction.
            this.FileService.ShareFile(pDFPath);
        }
        #endregion Methods

        #region Fields

        private string pDFPath;

        #endregion Fields

    }
}
