/*
 * Holds shared static state for the Android Bluetooth Classic layer: an Android Context, a logger
 * and messenger, and one Bluetooth device service. RegisterServices must run before anything
 * resolves IBluetoothDeviceService; it stores the context, creates the service, registers it with
 * the SimpleIoc locator and starts its receiver.
 */
using Android.Content;
using CommonServiceLocator;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using LANLADOR.AppKit.Core;
using LANLADOR.AppKit.BTClassic.Abstracts;
using LANLADOR.ConduitApp.Droid.Services.BluetoothClassic;


namespace LANLADOR.AppKit.BTClassic.Android
{
    public static class Bootloader
    {
        public static Context Context;
        public static ILogger logger;
        public static IMessenger messenger;
        private static BluetoothDeviceService service;

        /// <summary>
        /// Resolved from ServiceLocator on first read and cached; a value assigned to the public
        /// field beforehand is returned without any lookup.
        /// </summary>
        public static ILogger Logger {
            get {
                if (logger == null) {
                    logger = ServiceLocator.Current.GetInstance<ILogger>();
                }
                return logger;
            }
        }

        public static IMessenger Messenger {
            get {
                if (messenger == null) {
                    messenger = ServiceLocator.Current.GetInstance<IMessenger>();
                }
                return messenger;
            }
        }

        public static void InitializeServices()
        {
        }

        public static void RegisterServices(Context context)
        {
            Context = context;
            service = new BluetoothDeviceService();
            
            // Register Bluetooth Device Service
            (ServiceLocator.Current as SimpleIoc).Register<IBluetoothDeviceService>(() => service);
            service.RegisterReceiver();
        }

        /// <summary>
        /// Replaces only the stored Context; the service and its receiver registration are left as
        /// they are.
        /// </summary>
        public static void UpdateContext(Context context)
        {
            Context = context;
        }
        
    }
}
