/*
 * View model for the upload dashboard. It shows Wi-Fi, Bluetooth and cloud sign-in status, the
 * last device that sent a file, and counts of files stored on the phone, queued and already
 * uploaded. OnAppearing reads the current state from the services and registers messenger
 * handlers, and OnDisappearing unregisters them. While the page is visible those handlers keep the
 * counts and icons in step with file and connection messages. On the first appearance a background
 * task shows the terms-of-use popup and the getting-started carousel, then checks for paired
 * devices. The tap commands open other pages, a Bluetooth help carousel or the Wi-Fi settings.
 */
using System;

using System.Collections.Generic;
using System.Threading.Tasks;
using LANLADOR.AppKit.aeRosLink.Messages;
using LANLADOR.AppKit.BraviLin.Devices;
using LANLADOR.AppKit.BTClassic.Messages;
using LANLADOR.AppKit.Core.Resources;
using LANLADOR.ConduitApp.Messages;
using LANLADOR.ConduitApp.ViewModels.Base;
using LANLADOR.ConduitApp.Pages;
using LANLADOR.ConduitApp.Pages.Bases;
using Xamarin.Essentials;
using Xamarin.Forms;
using LANLADOR.ConduitApp.Resources;
using LANLADOR.ConduitApp.Popups;
using Device = Xamarin.Forms.Device;

namespace LANLADOR.ConduitApp.ViewModels.PageViewModels
{
    public class UploadPageViewModel : BasePageViewModel
    {
        #region Fields

        /// <summary>
        /// The lowercase public fields back the notifying properties below; writing to them
        /// directly does not notify the view.
        /// </summary>
        public string aerosConnectionImage;
        public string bluetoothIcon;
        public string deviceImage;
        public bool filesInTransit;
        public string phoneImage;
        public bool receivingFromDevice;
        public bool syncingToAeros;
        public string wifiIcon;
        private bool bluetoothEnabled;
        private bool connectedToAeros;
        private bool connectedToWifi;

        private string currentlyInQueue;
        private string currentlyOnDevice;
        /// <summary>
        /// This starts true and is cleared inside the first-run background task. It is set back to
        /// true if the user leaves before accepting the terms, so the next appearance repeats the
        /// first-run steps.
        /// </summary>
        private bool FirstAppearing = true;
        /// <summary>
        /// This holds the sender of the latest FileAddedMessage that named one, and it can be a
        /// device type that sets no image.
        /// </summary>
        private IOffloadable DeviceReceivedFromLast;
        private string nameOfDevice;
        private int numberOfFilesSyncedToAeros;

        #endregion Fields

        #region Constructors

        public UploadPageViewModel()
        {
            Logger.PageOpened("The upload page has been opened!");

            // The flex and the mobile device are not dependant-upon updating.
            PhoneImage = Base64Images.MobileDevice;
            DeviceImage = Base64Images.FlexScan;

            SyncingToAeros = false;
            ReceivingFromDevice = false;

            BluetoothGridTapped = new Command(BluetoothGridOnTap);

            DeviceTapped = new Command(DeviceOnTap);

            // The synced counter is read from persisted AppSettings, so the figure carries over
            // between page instances.
            NumberOfFilesSyncedToAeros = AppSettings.AerosSyncedCounter;

            CurrentlyInQueue = FileService.GetMarkedItemsCount().ToString();

            AerosTapped = new Command(AerosOnTap);
            LocalFilesTapped = new Command(LocalFilesOnTap);
            WifiTapped = new Command(OnWifiTapped);
            QueueTapped = new Command(OnQueueTapped);
        }

        #endregion Constructors

        #region Properties

        public string AerosConnectionImage
        {
            get { return aerosConnectionImage; }
            set
            {
                aerosConnectionImage = value;
                OnPropertyChanged(nameof(AerosConnectionImage));
            }
        }

        public Command AerosTapped { get; set; }

        /// <summary>
        /// This setter raises no change event of its own and only picks the icon; the BluetoothIcon
        /// property sends the notification.
        /// </summary>
        public bool BluetoothEnabled
        {
            get => bluetoothEnabled;
            set
            {
                bluetoothEnabled = value;
                if (value) { BluetoothIcon = Base64Images.BluetoothConnected; } else { BluetoothIcon = Base64Images.BluetoothNotConnected; }
            }
        }

        public Command BluetoothGridTapped { get; set; }

        public string BluetoothIcon
        {
            get { return bluetoothIcon; }
            set
            {
                bluetoothIcon = value;
                OnPropertyChanged(nameof(BluetoothIcon));
            }
        }

        public bool ConnectedToAeros
        {
            get => connectedToAeros;
            set
            {
                connectedToAeros = value;
                if (value) { AerosConnectionImage = Base64Images.CloudConnected; } else { AerosConnectionImage = Base64Images.CloudNotConnected; }
            }
        }

        public bool ConnectedToWifi
        {
            get => connectedToWifi;
            set
            {
                connectedToWifi = value;
                if (value) { WifiIcon = Base64Images.WifiConnected; } else { WifiIcon = Base64Images.WifiNotConnected; }
            }
        }

        public string CurrentlyInQueue
        {
            get => currentlyInQueue;
            set
            {
                // Only the exact string "0" clears FilesInTransit. For example "3", an empty
                // string or null all set it to true.
                if (value == "0")
                {
                    FilesInTransit = false;
                }
                else
                {
                    FilesInTransit = true;
                }

                currentlyInQueue = value;
                OnPropertyChanged(nameof(CurrentlyInQueue));
            }
        }

        public string CurrentlyOnDevice
        {
            get => currentlyOnDevice;
            set
            {
                currentlyOnDevice = value;
                OnPropertyChanged(nameof(CurrentlyOnDevice));
            }
        }

        public string DeviceImage
        {
            get { return deviceImage; }
            set
            {
                // A change event is raised only when the image actually changes, so the same image
                // assigned again on each FileAdded does not notify the view.
                if (deviceImage != value)
                {
                    deviceImage = value;
                    OnPropertyChanged(nameof(DeviceImage));
                }
            }
        }

        public Command DeviceTapped { get; set; }

        public bool FilesInTransit
        {
            get => filesInTransit;
            set
            {
                filesInTransit = value;
                OnPropertyChanged(nameof(FilesInTransit));
            }
        }

        public Command LocalFilesTapped { get; set; }

        public string NameOfDevice
        {
            // A blank name is returned unchanged. For example "Scan1" reads as
            // Translations.LastDevice + " : Scan1".
            get => (string.IsNullOrWhiteSpace(nameOfDevice)) ? nameOfDevice : Translations.LastDevice + " : " + nameOfDevice;
            set
            {
                nameOfDevice = value;
                OnPropertyChanged(nameof(NameOfDevice));
            }
        }

        public int NumberOfFilesSyncedToAeros
        {
            get => numberOfFilesSyncedToAeros;
            set
            {
                numberOfFilesSyncedToAeros = value;
                // The event names SyncedToAeros, the string property the view reads, because that
                // property is computed from this field.
                OnPropertyChanged("SyncedToAeros");
            }
        }

        public string PhoneImage
        {
            get { return phoneImage; }
            set
            {
                phoneImage = value;
                OnPropertyChanged(nameof(PhoneImage));
            }
        }

        public Command QueueTapped { get; set; }

        public bool ReceivingFromDevice
        {
            get => receivingFromDevice;
            set
            {
                receivingFromDevice = value;
                OnPropertyChanged(nameof(ReceivingFromDevice));
            }
        }

        public string SyncedToAeros
        {
            get { return numberOfFilesSyncedToAeros.ToString(); }
        }

        public bool SyncingToAeros
        {
            get => syncingToAeros;
            set
            {
                syncingToAeros = value;
                OnPropertyChanged(nameof(SyncingToAeros));
            }
        }

        public string WifiIcon
        {
            get { return wifiIcon; }
            set
            {
                wifiIcon = value;
                OnPropertyChanged(nameof(WifiIcon));
            }
        }

        public Command WifiTapped { get; set; }

        #endregion Properties

        #region Methods

        public override void OnAppearing()
        {
            base.OnAppearing();

            // Both full and constrained Internet access count as connected here.
            ConnectedToWifi = (Connectivity.NetworkAccess == NetworkAccess.Internet || Connectivity.NetworkAccess == NetworkAccess.ConstrainedInternet);
            BluetoothEnabled = BluetoothDeviceService.IsBluetoothEnabled();
            ConnectedToAeros = AerosLinkAccountService.IsSignedIn;
            CurrentlyOnDevice = FileService.GetItemsCount().ToString();
            SyncingToAeros = AerosLinkFileService.CurrentlyUploading;
            CurrentlyInQueue = FileService.GetMarkedItemsCount().ToString();
            NumberOfFilesSyncedToAeros = AppSettings.AerosSyncedCounter;
            ReceivingFromDevice = false;

            // This runs on every appearance; OnDisappearing unregisters everything, so each visit
            // holds one set of handlers.
            SubscribeToMessages();

            if (FirstAppearing)
            {
                if (AppSettings.FirstRun)
                {
                    AnalyticsService.LogFirstLaunch();
                    AppSettings.FirstRun = false;
                }

                AnalyticsService.LogNewSession();

                // The first-run work runs off the UI thread, so the popup wait below and the
                // blocking device lookup do not hold up page rendering.
                Task.Run(() =>
                {
                    FirstAppearing = false;
                    BluetoothEnabled = BluetoothDeviceService.IsBluetoothEnabled();

                    if (!AppSettings.TermsOfUseAccepted)
                    {
                        Logger.Information("The user has not yet accepted the terms of use. popping that up now", null, nameof(OnAppearing));

                        var termsOfUsePopup = new TermsOfUsePopup();
                        // The setting is read again after Show, so a user who declines the terms
                        // takes the branch below.
                        termsOfUsePopup.Show();

                        if (!AppSettings.TermsOfUseAccepted)
                        {
                            // there is an ios bug where the show returns immediately. I don't want to break anything on android.
                            if (Device.RuntimePlatform == Device.iOS)
                            {
                                // wait for the popup to open
                                System.Threading.Thread.Sleep(500);
                            }

                            // If the user is still on the page without having accepted, the app is
                            // closed. If they have already navigated away, FirstAppearing is reset
                            // so the check runs again on the next appearance.
                            if (OnPage)
                            {
                                Logger.Error("The AppSettings.Terms of user accepted was not true after displaying the user the popup... The app will now terminate");
                                global::ConduitApp.App.CloseAppCommand.Execute(null);
                            }
                            else
                            {
                                FirstAppearing = true;
                                // navigated away
                                return;
                            }
                        }

                        var carouselStringList = new List<string>()
                        {
                            "LANLADOR.ConduitApp.Resources.EmbeddedImages.GettingStartedCarousel.GettingStarted1.jpg",
                            "LANLADOR.ConduitApp.Resources.EmbeddedImages.GettingStartedCarousel.GettingStarted2.jpg",
                            "LANLADOR.ConduitApp.Resources.EmbeddedImages.GettingStartedCarousel.GettingStarted3.jpg"
                        };

                        // The carousel is shown only once the terms have been accepted during this
                        // run.
                        ShowImagesInCarousel(carouselStringList, InAppTranslations.WelcomeToTheFlexApp);
                        Logger.Information("Terms of use were accepted by the user", null, nameof(OnAppearing));
                    }

                    if (BluetoothDeviceService.SupportsPairing)
                    {
                        try
                        {
                            BluetoothDeviceManager.UpdateBluetoothAdapterState(true);
                            try
                            {
                                var pairedDevices = BluetoothDeviceManager.GetPairedBraviLin();
                                // Wait blocks this background thread until the paired-device list
                                // is ready. Any exception from the lookup or the adapter update is
                                // swallowed, so no prompt is shown in that case.
                                pairedDevices.Wait();
                                // The prompt is offered only when the list comes back empty.
                                if (pairedDevices.Result.Count == 0)
                                {
                                    // The user does not have any devices paired.
                                    Logger.Information("We didn't find any LANLADOR paired devices on android/UWP so we are prompting the user to navigate to the devices page.", null, nameof(OnAppearing));
                                    PromptNavigateToDevicesPage();
                                }
                            }
                            catch
                            {
                            }
                        }
                        catch
                        {
                        }
                    }
                });
            }
        }

        public override void OnDisappearing()
        {
            base.OnDisappearing();
            // Unregistering here stops handlers from updating the page while it is not visible.
            UnsubscribeToMessages();
        }

        private async void AerosOnTap(object obj)
        {
            // When the user is already signed in, this tap does nothing.
            if (!AerosLinkAccountService.IsSignedIn)
            {
                Logger.UserInteraction("The Aeros Button was tapped, The user is not logged in so we are opening the login page");
                await NavigationService.NavigateTo(PageKey.LoginPageUrl, true);
            }
        }

        private void BluetoothGridOnTap(object obj)
        {
            Logger.UserInteraction("The bluetooth grid was tapped. Opening up the bluetooth pairing section");
            NavigateToTestDeviceListPage();
        }

        private void DeviceOnTap(object obj)
        {
            Logger.UserInteraction("The device was Tapped. Opening up the bluetooth pairing section.");
            // Device taps reuse the Bluetooth grid path, so both lead to the same help carousel or
            // devices page.
            BluetoothGridOnTap(obj);// just calling the bluetooth grids action for the time being.
        }

        private void FileAdded(FileAddedMessage args)
        {
            Logger.Information("Upload Page received a file added message for the following file:" + args.FilePath, null, nameof(FileAdded));

            // A message with no sender only refreshes the counts at the bottom of this method.
            if (args.SenderDeviceRecievedFrom != null)
            {
                DeviceReceivedFromLast = args.SenderDeviceRecievedFrom;

                // Each known device type sets the image, the displayed name and the persisted
                // last-used name. A sender of any other type is still stored but leaves these
                // unchanged.
                if (DeviceReceivedFromLast is FlexScan)
                {
                    // update image first off... if it was, then it's a flexnetscan
                    DeviceImage = Base64Images.FlexScan;
                    NameOfDevice = (DeviceReceivedFromLast as FlexScan).Name;
                    AppSettings.LastUsedDevice = (DeviceReceivedFromLast as FlexScan).Name;
                }

                if (DeviceReceivedFromLast is FocisFlex)
                {
                    DeviceImage = Base64Images.FocisFlex;
                    NameOfDevice = (DeviceReceivedFromLast as FocisFlex).Name;
                    AppSettings.LastUsedDevice = (DeviceReceivedFromLast as FocisFlex).Name;
                }
            }

            // Both counts are re-read from FileService rather than adjusted by one, so they always
            // match the stored files.
            CurrentlyOnDevice = FileService.GetItemsCount().ToString();
            CurrentlyInQueue = FileService.GetMarkedItemsCount().ToString();
        }

        private void FileDeleted(FileDeletedMessage args)
        {
            Logger.Information("Upload Page received a file deleted message for the following file:" + args.FilePath, null, nameof(FileDeleted));

            // Only the on-phone count is refreshed here; the queue count is left as it was.
            CurrentlyOnDevice = FileService.GetItemsCount().ToString();
        }

        private void FileTransferStatusChanged(FileTransferStatusMessage args)
        {
            Logger.Information("Upload page received a file transfer status change setting it to:" + args.FileTransfersInProcess.ToString(), null, nameof(FileTransferStatusChanged));

            ReceivingFromDevice = args.FileTransfersInProcess;
        }

        private void FileUploaded(FileUploadedMessage args)
        {
            Logger.Information("Upload page received file file uploaded message for the file :" + args.FilePath, null, nameof(FileUploaded));

            // The upload path is expected to have updated AppSettings.AerosSyncedCounter already,
            // and it is re-read here along with the queue count.
            NumberOfFilesSyncedToAeros = AppSettings.AerosSyncedCounter;
            CurrentlyInQueue = FileService.GetMarkedItemsCount().ToString();
        }

        private async void LocalFilesOnTap(object obj)
        {
            Logger.UserInteraction("The user tapped the local device image on the upload page");
            await NavigationService.NavigateTo(PageKey.LocalFilesUrl, true);
        }

        private async void NavigateToTestDeviceListPage()
        {
            // Platforms without in-app pairing get a carousel of pairing-help images in place of
            // the devices page.
            if (!BluetoothDeviceService.SupportsPairing)
            {
                var carouselStringList = new List<string>()
                {
                    "LANLADOR.ConduitApp.Resources.EmbeddedImages.FlexScanCarousel.iOS.FlexScanBTImage1.jpg",
                    "LANLADOR.ConduitApp.Resources.EmbeddedImages.FlexScanCarousel.iOS.FlexScanBTImage2.jpg",
                    "LANLADOR.ConduitApp.Resources.EmbeddedImages.FlexScanCarousel.iOS.FlexScanBTImage3.jpg",
                    "LANLADOR.ConduitApp.Resources.EmbeddedImages.FlexScanCarousel.iOS.FlexScanBTImage4.jpg",
                    "LANLADOR.ConduitApp.Resources.EmbeddedImages.FlexScanCarousel.iOS.FlexScanBTImage5.jpg",
                    "LANLADOR.ConduitApp.Resources.EmbeddedImages.FlexScanCarousel.iOS.FlexScanBTImage6.jpg",
                    "LANLADOR.ConduitApp.Resources.EmbeddedImages.FlexScanCarousel.iOS.FlexScanBTImage7.jpg",
                    "LANLADOR.ConduitApp.Resources.EmbeddedImages.FlexScanCarousel.iOS.FlexScanBTImage8.jpg"
                };

                ShowImagesInCarousel(carouselStringList, Translations.BluetoothPairingHelp);
            }
            else
            {
                await NavigationService.NavigateTo<BluetoothDevicesPage>();
            }

            // The null-conditional call skips tracking when no reporting service is set; otherwise
            // the event is recorded on both branches.
            CrashAnalyticsReportingService?.TrackEvent("Connect to FlexScan Button Clicked");
        }

        private async void OnQueueTapped(object obj)
        {
            Logger.UserInteraction("The user tapped the local device image on the upload page");
            await NavigationService.NavigateTo(PageKey.InQueueURL, true);
        }

        private void OnWifiTapped(object obj)
        {
            global::ConduitApp.App.OpenWifiSettings?.Execute(null);
        }

        private void PromptNavigateToDevicesPage()
        {
            if (BluetoothDeviceService.SupportsPairing)
            {
                // When the user answers yes, BluetoothGridTapped runs, so the prompt leads to the
                // same page as tapping the Bluetooth grid.
                DialogService.ShowMessage(Translations.NoPairedLANLADORDeviceDetectedWouldYouLikeToPairOne, Translations.NoDeviceSelectedTitle, Translations.Text_Yes, Translations.Text_No, yesClicked =>
                {
                    if (yesClicked)
                    {
                        BluetoothGridTapped.Execute(null);
                    }
                });
            }
        }

        private void SubscribeToMessages()
        {
            Logger.Information("Subscribing to messages on the Upload Page", null, nameof(SubscribeToMessages));

            // Handlers are keyed to this instance, which lets UnsubscribeToMessages remove them
            // all with a single call.
            Messenger.Register<AerosLinkAccountStatus>(this, (m) =>
            {
                ConnectedToAeros = m.IsLoggedIn;
            }, false);

            Messenger.Register<SyncInProcessMessage>(this, SyncInProcessMessageRecieved, false);

            Messenger.Register<BluetoothDisabledMessage>(this, (msg) =>
            {
                BluetoothEnabled = false;
            }, false);

            Messenger.Register<BluetoothEnabledMessage>(this, (msg) =>
            {
                BluetoothEnabled = true;
            }, false);

            Messenger.Register<FileTransferStatusMessage>(this, FileTransferStatusChanged, false);

            Messenger.Register<FileUploadedMessage>(this, FileUploaded, false);

            Messenger.Register<FileDeletedMessage>(this, FileDeleted, false);

            Messenger.Register<FileAddedMessage>(this, FileAdded, false);

            Messenger.Register<ConnectivityChangedMessage>(this, (msg) =>
            {
                // This handler asks App.Connectivity for Internet access instead of checking
                // NetworkAccess as OnAppearing does.
                if (global::ConduitApp.App.Connectivity.HasInternetAccess)
                {
                    ConnectedToWifi = true;
                }
                else
                {
                    ConnectedToWifi = false;
                }
            }, false);
        }

        private void SyncInProcessMessageRecieved(SyncInProcessMessage args)
        {
            Logger.Information("Sync In Process Message received setting status to :" + args.InProcess.ToString(), null, nameof(SyncInProcessMessageRecieved));

            SyncingToAeros = args.InProcess;
        }

        private void UnsubscribeToMessages()
        {
            Logger.Information("UnSubscribing to messages on the Upload Page", null, nameof(UnsubscribeToMessages));

            Messenger.Unregister(this);
        }

        #endregion Methods
    }
}
