/*
 * Implements MvvmLight's INavigationService on the app's FlyoutPage: pages go on the navigation
 * stack of the flyout's Detail page, popups on the Rg.Plugins.Popup stack, and the drawer is
 * opened, closed or locked through flyout properties. String keys resolve to page types through a
 * fixed dictionary, and each navigation creates a fresh page. Stack changes go through
 * OnMainThread, which runs them on the UI thread and returns an awaitable task; drawer changes are
 * queued to the main thread with no task. App.MainPageInstance has to be a FlyoutPage, otherwise
 * Flyout is null and these members fail.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ConduitApp;
using GalaSoft.MvvmLight.Views;
using LANLADOR.AppKit.Core.Resources;
using LANLADOR.ConduitApp.Classes;
using LANLADOR.ConduitApp.Classes.Items;
using LANLADOR.ConduitApp.Pages;
using LANLADOR.ConduitApp.Pages.Bases;
using LANLADOR.ConduitApp.Pages.FilesBranch;
using LANLADOR.ConduitApp.Pages.LoginBranch;
using LANLADOR.ConduitApp.Pages.ProjectsBranch;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace LANLADOR.ConduitApp.Services
{
    /// <summary>
    /// Pushes pages on the flyout's Detail navigation page, popups on the popup stack, and opens
    /// or closes the drawer.
    /// </summary>
    public class NavigationService : INavigationService
    {
        private static readonly Dictionary<string, Type> Pages = new Dictionary<string, Type>
        {
            { PageKey.AboutPage, typeof(AboutPage) },
            { PageKey.DeleteAccountPage, typeof(DeleteAccountPage) },
            { PageKey.ForgotPasswordPage, typeof(ForgotPasswordPage) },
            { PageKey.HelpPageUrl, typeof(HelpPage) },
            { PageKey.InQueueURL, typeof(InQueuePage) },
            { PageKey.LocalFilesUrl, typeof(LocalFilesListPage) },
            { PageKey.LoginPageUrl, typeof(SignInPage) },
            { PageKey.OrganizationPageUrl, typeof(SelectOrganizationPage) },
            { PageKey.SettingsPageUrl, typeof(SettingsPage) },
            { PageKey.SignUpPage, typeof(SignUpPage) },
            { PageKey.UploadPageUrl, typeof(UploadPage) },
        };

        /// <summary>
        /// Matches the type of the page on top of the Detail stack against the dictionary; a page
        /// with no key, such as an ImageViewPage, or an empty stack gives null, the default key.
        /// </summary>
        public string CurrentPageKey => Pages.FirstOrDefault(page => page.Value == Navigation.NavigationStack.LastOrDefault()?.GetType()).Key;

        private static FlyoutPage Flyout => App.MainPageInstance as FlyoutPage;

        private static INavigation Navigation => Flyout.Detail.Navigation;

        public void ChangeDrawerState(bool open)
        {
            // Queued rather than awaited, so the drawer state changes after this method returns.
            Device.BeginInvokeOnMainThread(() => Flyout.IsPresented = open);
        }

        public Task DisplayLinkExternally(string url)
        {
            return Browser.OpenAsync(url);
        }

        public Task DisplayLocalImage(Item item)
        {
            switch (item)
            {
                case InspectionItem inspection:
                    // Each item type uses a different ImageViewPage constructor; fiber and overlay
                    // items pass their first file path, so they need at least one path. Any other
                    // item type opens nothing and returns a completed task.
                    return NavigateTo(new ImageViewPage(inspection.ImageData, inspection.OverlayData, inspection.Name), true);
                case FiberItem fiber:
                    return NavigateTo(new ImageViewPage(fiber.ImageData, fiber.Name, App.FileService.GetFilePath(fiber)[0]), true);
                case OverlayItem overlay:
                    return NavigateTo(new ImageViewPage(overlay.ImageData, overlay.Name, App.FileService.GetFilePath(overlay)[0]), true);
                default:
                    return Task.CompletedTask;
            }
        }

        public Task DisplayLocalPDF(string path)
        {
            return NavigateTo(new LocalPDFViewerPage(path), true);
        }

        /// <summary>
        /// Downloads the PDF into CachedUserGuides when online and shows the copy there; with no
        /// copy a toast says so.
        /// </summary>
        public async Task DisplayRemotePDF(string url, string fileName)
        {
            // Relative name: the download is saved under it, and the shown file is the same name
            // joined to DefaultSaveLocation.
            var cachedFile = Path.Combine("CachedUserGuides", fileName);
            try
            {
                var data = await PdfDownloadHelper.DownloadFile(url);
                // An empty download leaves any existing cached copy untouched, as does a failed
                // one, which is only logged.
                if (data.Length > 0)
                {
                    App.FileSaveInterface.Save(cachedFile, data);
                }
            }
            catch (Exception e)
            {
                App.Logger.Exception($"Downloading {url} failed", e, GetType(), nameof(DisplayRemotePDF));
            }

            // Checked after the download attempt, so a copy cached earlier is still shown when
            // offline.
            if (PdfDownloadHelper.PDFIsDownloaded(fileName))
            {
                await DisplayLocalPDF(Path.Combine(App.FileSaveInterface.DefaultSaveLocation, cachedFile));
            }
            else
            {
                App.ToastNotificationService.Notify(Translations.NoInternetDetectedAndNoCachedVersionCurrentlyAvailablePleaseTryAgainLater);
            }
        }

        public Task GoBack(bool animated)
        {
            return Pop(animated);
        }

        public Task NavigateTo(string pageKey, bool animated = false)
        {
            if (!Pages.TryGetValue(pageKey, out var pageType))
            {
                throw new ArgumentException($"No page has the key {pageKey}", nameof(pageKey));
            }
            // Activator needs a public parameterless constructor on the page type; a new instance
            // is made on every call, so navigating to the same key twice pushes two pages.
            return OnMainThread(() => NavigateTo((Page)Activator.CreateInstance(pageType), animated));
        }

        public Task NavigateTo(Page page, bool animated = false)
        {
            return OnMainThread(() => Navigation.PushAsync(page, animated));
        }

        public Task NavigateTo<TPage>(bool animated = false) where TPage : Page, new()
        {
            return NavigateTo(new TPage(), animated);
        }

        public Task Pop(bool animated = false)
        {
            return OnMainThread(() => Navigation.PopAsync(animated));
        }

        public Task PopPopup(bool animated = false)
        {
            return OnMainThread(() => PopupNavigation.Instance.PopAsync(animated));
        }

        public Task PopToRoot()
        {
            return OnMainThread(() => Navigation.PopToRootAsync());
        }

        public Task PushPopup(PopupPage popup)
        {
            return OnMainThread(() => PopupNavigation.Instance.PushAsync(popup));
        }

        public void SetSlideOutDrawerEnabled(bool enabled)
        {
            Device.BeginInvokeOnMainThread(() => Flyout.IsGestureEnabled = enabled);
        }

        void INavigationService.GoBack()
        {
            // The interface method returns void, so the task is not awaited and its exceptions are
            // not observed here.
            GoBack(false);
        }

        void INavigationService.NavigateTo(string pageKey)
        {
            NavigateTo(pageKey);
        }

        /// <summary>
        /// The parameter is dropped; the page is created without it.
        /// </summary>
        void INavigationService.NavigateTo(string pageKey, object parameter)
        {
            NavigateTo(pageKey);
        }

        private static Task OnMainThread(Func<Task> action)
        {
            // Off the UI thread the action is marshalled and awaited through
            // InvokeOnMainThreadAsync; on it the action runs directly, with no extra dispatch.
            return Device.IsInvokeRequired ? Device.InvokeOnMainThreadAsync(action) : action();
        }
    }
}
