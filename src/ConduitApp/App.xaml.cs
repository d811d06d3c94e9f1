/*
 * Serves as the Xamarin.Forms application class and as a static hub for services. RegisterServices
 * fills the SimpleIoc container, and each static property resolves its service through
 * ServiceLocator on first read and then caches it. Order matters: Ioc must hold a container before
 * RegisterServices runs, and registration must finish before the constructor, because the
 * constructor reads AppSettings. InitializeServices then starts the account, Bluetooth offload,
 * connectivity and logging services. The static background and foreground hooks turn lifecycle
 * changes into messages on the shared messenger.
 */
using LANLADOR.ConduitApp.Interfaces;
using LANLADOR.ConduitApp.Messages;
using LANLADOR.ConduitApp.Pages;
using LANLADOR.ConduitApp.Resources;
using LANLADOR.ConduitApp.Services;
using LANLADOR.AppKit.aeRosLink;
using LANLADOR.AppKit.aeRosLink.Services;
using LANLADOR.AppKit.BTClassic;
using LANLADOR.AppKit.Core;
using LANLADOR.AppKit.Core.Interfaces;
using LANLADOR.AppKit.Core.Interfaces.AppSettings;
using LANLADOR.AppKit.BTClassic.Abstracts;
using CommonServiceLocator;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Views;
using Xamarin.Forms;
using Xamarin.Essentials;
using LANLADOR.AppKit.BTClassic.Interfaces;

namespace ConduitApp
{
    public partial class App : Application
    {
        #region Private Members
        /// <summary>
        /// Backing caches for the lazy properties below; each stays null until its property is
        /// first read.
        /// </summary>
        private static AerosLinkAccountService aerosLinkAccountService;
        private static AerosLinkFileService aerosLinkFileService;
        private static AbstractAppSettings appSettings;
        private static IBluetoothDeviceManager bluetoothDeviceManager;
        private static IBluetoothDeviceService bluetoothDeviceService;
        /// <summary>
        /// Unlike the other fields, InitializeServices creates this directly with new instead of
        /// resolving it from the container.
        /// </summary>
        private static BluetoothOffloadService BluetoothOffloadService;
        private static IConnectivity connectivity;
        private static ICrashAnalyticsReportingService crashAnalyticsReportingService;
        private static IDialogService dialogService;
        private static IFileSaveInterface fileSaveInterface;
        private static FileService fileService;
        private static Logger logger;
        private static IMessenger messenger;
        private static NavigationService navigationService;
        private static INotificationService notificationService;
        private static IToastNotificationService toastNotificationService;
        private static IViewFileService viewFileService;
        #endregion
        #region Public Bools
        public static bool AppIsInForeground = false;
        public static string AppName = "FlexApp";
        /// <summary>
        /// Set before any of the initialization work runs, so a second call does nothing, and a
        /// call that throws partway is not retried later.
        /// </summary>
        public static bool Initialized = false;
        /// <summary>
        /// Guards RegisterServices in the same way, so services are never registered twice in the
        /// container.
        /// </summary>
        public static bool Registered = false;
        #endregion
        #region Public Commands
        public static Command CloseAppCommand;
        public static Command OpenWifiSettings;
        #endregion
        #region Public Pages
        /// <summary>
        /// Holds the same page the constructor assigns to MainPage.
        /// </summary>
        public static Page MainPageInstance;
        #endregion
        #region Public Objects
        /// <summary>
        /// Resolved eagerly in RegisterServices as soon as its type is registered, unlike the
        /// lazily resolved services.
        /// </summary>
        public static AppCenterAnalyticsService AnalyticsService;
        /// <summary>
        /// Container used by RegisterServices, which calls Register and GetInstance on it directly,
        /// so it must be set before that method runs.
        /// </summary>
        public static SimpleIoc Ioc;
        #endregion
        #region AerosLinkAccountService Properties
        public static AerosLinkAccountService AerosLinkAccountService
        {
            get
            {
                if (aerosLinkAccountService == null)
                {
                    // The as cast yields null if the registered implementation is a different
                    // type; the field then stays null and every read repeats the lookup.
                    aerosLinkAccountService = ServiceLocator.Current.GetInstance<IAerosLinkAccountService>() as AerosLinkAccountService;
                }

                return aerosLinkAccountService;
            }
        }
        #endregion
        #region AerosLinkFileService Properties
        public static AerosLinkFileService AerosLinkFileService
        {
            get
            {
                if (aerosLinkFileService == null)
                {
                    // Looked up by its concrete type, which matches how RegisterServices registers
                    // it.
                    aerosLinkFileService = ServiceLocator.Current.GetInstance<AerosLinkFileService>();
                }

                return aerosLinkFileService;
            }
        }
        #endregion
        #region AppSettings Properties
        public static AbstractAppSettings AppSettings
        {
            get
            {
                if (appSettings == null)
                {
                    // RegisterServices maps IAppSettings to AppSettings; the cast to the abstract
                    // base exposes members such as LastKnownPlatform and DarkMode.
                    appSettings = ServiceLocator.Current.GetInstance<IAppSettings>() as AbstractAppSettings;
                }

                return appSettings;
            }
        }
        #endregion
        #region BluetoothDeviceManager Properties
        public static IBluetoothDeviceManager BluetoothDeviceManager
        {
            get
            {
                if (bluetoothDeviceManager == null)
                {
                    // Resolved once and cached; later reads skip the locator entirely.
                    bluetoothDeviceManager = ServiceLocator.Current.GetInstance<IBluetoothDeviceManager>();
                }

                return bluetoothDeviceManager;
            }
        }
        #endregion
        #region BluetoothDeviceService Properties
        public static IBluetoothDeviceService BluetoothDeviceService
        {
            get
            {
                if (bluetoothDeviceService == null)
                {
                    bluetoothDeviceService = ServiceLocator.Current.GetInstance<IBluetoothDeviceService>();
                }

                return bluetoothDeviceService;
            }
        }
        #endregion
        #region Connectivity Properties
        public static IConnectivity Connectivity
        {
            get
            {
                if (connectivity == null)
                {
                    // InitializeServices casts this instance to the app's own Connectivity class
                    // to call Init, so the registration must keep that type.
                    connectivity = ServiceLocator.Current.GetInstance<IConnectivity>();
                }
                return connectivity;
            }
        }
        #endregion
        #region CrashAnalyticsReportingService Properties
        public static ICrashAnalyticsReportingService CrashAnalyticsReportingService
        {
            get
            {
                if (crashAnalyticsReportingService == null)
                {
                    crashAnalyticsReportingService = ServiceLocator.Current.GetInstance<ICrashAnalyticsReportingService>();
                }

                return crashAnalyticsReportingService;
            }
        }
        #endregion
        #region DialogService Properties
        public static IDialogService DialogService
        {
            get
            {
                if (dialogService == null)
                {
                    dialogService = ServiceLocator.Current.GetInstance<IDialogService>();
                }
                return dialogService;
            }
        }
        #endregion
        #region FileSaveInterface Properties
        public static IFileSaveInterface FileSaveInterface
        {
            get
            {
                if (fileSaveInterface == null)
                {
                    fileSaveInterface = ServiceLocator.Current.GetInstance<IFileSaveInterface>();
                }

                return fileSaveInterface;
            }
        }
        #endregion
        #region FileService Properties
        public static FileService FileService
        {
            get
            {
                if (fileService == null)
                {
                    fileService = ServiceLocator.Current.GetInstance<FileService>();
                }

                return fileService;
            }
        }
        #endregion
        #region Logger Properties
        public static Logger Logger
        {
            get
            {
                if (logger == null)
                {
                    // Cast to the concrete Logger so that InitializeServices can call
                    // RegisterWriter on it.
                    logger = ServiceLocator.Current.GetInstance<ILogger>() as Logger;
                }
                return logger;
            }
        }
        #endregion
        #region Messenger Properties
        public static IMessenger Messenger
        {
            get
            {
                if (messenger == null)
                {
                    // Registration uses a factory that returns Messenger.Default, so every
                    // resolution yields the same shared instance.
                    messenger = ServiceLocator.Current.GetInstance<IMessenger>();
                }

                return messenger;
            }
        }
        #endregion
        #region NavigationService Properties
        public static NavigationService NavigationService
        {
            get
            {
                if (navigationService == null)
                {
                    // Cast to the concrete NavigationService; a different registered type would
                    // give null here.
                    navigationService = ServiceLocator.Current.GetInstance<INavigationService>() as NavigationService;
                }

                return navigationService;
            }
        }
        #endregion
        #region NotificationService Properties
        public static INotificationService NotificationService
        {
            get
            {
                if (notificationService == null)
                {
                    notificationService = ServiceLocator.Current.GetInstance<INotificationService>();
                }

                return notificationService;
            }
        }
        #endregion
        #region ToastNotificationService Properties
        public static IToastNotificationService ToastNotificationService
        {
            get
            {
                if (toastNotificationService == null)
                {
                    toastNotificationService = ServiceLocator.Current.GetInstance<IToastNotificationService>();
                }

                return toastNotificationService;
            }
        }
        #endregion
        #region ViewFileService Properties
        public static IViewFileService ViewFileService
        {
            get
            {
                if (viewFileService == null)
                {
                    viewFileService = ServiceLocator.Current.GetInstance<IViewFileService>();
                }

                return viewFileService;
            }
        }
        #endregion

        #region App Constructor
        public App()
        {
            // Loads the XAML for the application, including the resources that GetResource reads.
            InitializeComponent();

            // Reading AppSettings here resolves it from the container, so RegisterServices must
            // already have run.
            AppSettings.LastKnownPlatform = Device.RuntimePlatform;
            // Dark mode is reset to false on every start, overriding any stored value.
            AppSettings.DarkMode = false;

            MainPage = new MainFlyoutPage();

            // Copies the new page into the static field so code outside the instance can reach it.
            MainPageInstance = MainPage;

            // Records the current version and build in the Xamarin.Essentials version history.
            VersionTracking.Track();
        }
        #endregion

        #region Public Static Methods
        public static object GetResource(string name)
        {
            // Searches only the application-level resource dictionary; if the key is absent,
            // tempResource is left null, so the method returns null instead of throwing.
            Application.Current.Resources.TryGetValue(name, out object tempResource);

            return tempResource;
        }

        public static void InitializeServices()
        {
            if (!Initialized)
            {
                Initialized = true;

                // A stored session is restored only when a token exists; a null or empty token
                // skips the account load.
                if (!string.IsNullOrEmpty(AppSettings.AuthenticationToken))
                {
                    AerosLinkAccountService.LoadFromSettings(false);
                }

                // Created and initialized here on every first initialization, after the account
                // load and before connectivity starts.
                BluetoothOffloadService = new BluetoothOffloadService();
                BluetoothOffloadService.Init();

                (Connectivity as LANLADOR.ConduitApp.Services.Connectivity).Init();

                // The basic log writer is attached last, after the other services have started.
                Logger.RegisterWriter(new BasicLogWriter());
            }
        }

        public static void OnBackgrounded()
        {
            // Published on the shared messenger; only registered recipients of this message type
            // react.
            Messenger.Send(new AppBackgroundedMessage());
        }

        public static void OnForegrounded()
        {
            // Counterpart of OnBackgrounded; it sends the foreground message on the same
            // messenger.
            Messenger.Send(new AppForegroundedMessage());
        }

        public static void RegisterServices()
        {
            if (!Registered)
            {
                Registered = true;

                // A factory lambda rather than a type mapping, so the container hands out the
                // MvvmLight default messenger.
                Ioc.Register<IMessenger>(() => GalaSoft.MvvmLight.Messaging.Messenger.Default);

                Ioc.Register<AppCenterAnalyticsService>();
                Ioc.Register<ICrashAnalyticsReportingService, CrashAnalyticsService>();
                Ioc.Register<ILogger, Logger>();
                Ioc.Register<IAppSettings, AppSettings>();

                // Resolving here constructs the analytics service immediately, so its type must be
                // registered on the line above first.
                AnalyticsService = Ioc.GetInstance<AppCenterAnalyticsService>();

                Ioc.Register<IConnectivity, LANLADOR.ConduitApp.Services.Connectivity>();
                Ioc.Register<FileService>();
                Ioc.Register<INavigationService, NavigationService>();

                // The library's own registrations run before the app adds its file and upload
                // services and the Bluetooth Classic registrations.
                AerosLink.RegisterServices();
                Ioc.Register<AerosLinkFileService>();
                Ioc.Register<AerosUploadService>();
                BTClassic.RegisterServices();
            }
        }
        #endregion
        #region Xamarin.Forms Start/OnSleep/OnResume
        /// <summary>
        /// Left empty; the static OnBackgrounded and OnForegrounded methods publish the lifecycle
        /// messages instead.
        /// </summary>
        protected override void OnStart()
        {
            // Handle when your app starts
        }

        /// <summary>
        /// Empty override; no work is done when the app goes to sleep.
        /// </summary>
        protected override void OnSleep ()
		{
            // Handle when your app sleeps
        }

		/// <summary>
		/// Empty override; resuming triggers nothing here.
		/// </summary>
		protected override void OnResume ()
		{
            // Handle when your app resumes

        }
        #endregion
    }
}
