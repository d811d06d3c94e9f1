/*
 * Base for page view models: exposes the services held on App as read-only properties, so bindings
 * and subclasses reach them without having them passed in, and raises PropertyChanged for Title
 * and IsBusy. BasePage sets OnPage and calls OnAppearing and OnDisappearing, which subclasses
 * override. Each service property reads App on every access, so a service replaced on App is seen
 * at once.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using ConduitApp;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Views;
using LANLADOR.AppKit.aeRosLink.Services;
using LANLADOR.AppKit.BTClassic.Abstracts;
using LANLADOR.AppKit.BTClassic.Interfaces;
using LANLADOR.AppKit.Core;
using LANLADOR.AppKit.Core.Interfaces;
using LANLADOR.AppKit.Core.Interfaces.AppSettings;
using LANLADOR.ConduitApp.Interfaces;
using LANLADOR.ConduitApp.Pages.Bases;
using LANLADOR.ConduitApp.Popups;
using LANLADOR.ConduitApp.Services;
using Xamarin.Forms;

namespace LANLADOR.ConduitApp.ViewModels.Base
{
    /// <summary>
    /// View model of a page: the app's services as App exposes them, and the page's state.
    /// </summary>
    public class BasePageViewModel : INotifyPropertyChanged
    {
        private bool isBusy;
        private string title;

        public BasePageViewModel()
        {
            // Each view model gets its own help command; the async lambda awaits the navigation,
            // so executing the command returns before the help page is pushed.
            HelpCommand = new Command(async () => await NavigationService.NavigateTo(PageKey.HelpPageUrl, true));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public AerosLinkAccountService AerosLinkAccountService => App.AerosLinkAccountService;
        public AerosLinkFileService AerosLinkFileService => App.AerosLinkFileService;
        public AppCenterAnalyticsService AnalyticsService => App.AnalyticsService;
        public AbstractAppSettings AppSettings => App.AppSettings;
        public IBluetoothDeviceManager BluetoothDeviceManager => App.BluetoothDeviceManager;
        public IBluetoothDeviceService BluetoothDeviceService => App.BluetoothDeviceService;
        public IConnectivity Connectivity => App.Connectivity;
        public ICrashAnalyticsReportingService CrashAnalyticsReportingService => App.CrashAnalyticsReportingService;
        public IDialogService DialogService => App.DialogService;
        public IFileSaveInterface FileSaveInterface => App.FileSaveInterface;
        public FileService FileService => App.FileService;
        public Logger Logger => App.Logger;
        public IMessenger Messenger => App.Messenger;
        public NavigationService NavigationService => App.NavigationService;
        public IToastNotificationService ToastNotificationService => App.ToastNotificationService;

        public Command HelpCommand { get; }

        public bool IsBusy
        {
            get => isBusy;
            set
            {
                // Raises PropertyChanged on every set, even when the value is unchanged.
                isBusy = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// True while the page is shown.
        /// </summary>
        public bool OnPage { get; set; }

        public string Title
        {
            get => title;
            set
            {
                title = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Empty hooks for subclasses; BasePage calls them after setting OnPage, so an override can
        /// rely on OnPage already being updated.
        /// </summary>
        public virtual void OnAppearing()
        {
        }

        public virtual void OnDisappearing()
        {
        }

        /// <summary>
        /// Opens the carousel popup on the embedded images named by their resource ids.
        /// </summary>
        public void ShowImagesInCarousel(List<string> resourceIds, string title)
        {
            // Queued to the main thread and not awaited, so the popup opens after this method
            // returns; each call pushes a new popup.
            Device.BeginInvokeOnMainThread(async () => await NavigationService.PushPopup(new ImagesCarouselPopup(resourceIds, title)));
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // CallerMemberName supplies the calling member's name, so Title's setter raises
            // "Title".
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
