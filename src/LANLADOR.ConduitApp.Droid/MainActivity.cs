/*
 * Boots the app when Android creates the activity: it builds the IoC container, registers the
 * Android-side services, ties the app's close and Wi-Fi commands to this activity, and then loads
 * the Forms App. Resume and pause copy the foreground state into App and the Bluetooth manager.
 * The back button goes to the popup plugin first.
 */
using Android.Content;
using Android.OS;
using CommonServiceLocator;
using ConduitApp;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Views;
using LANLADOR.AppKit.aeRosLink.Clients;
using LANLADOR.AppKit.BTClassic.Android;
using LANLADOR.AppKit.Core.Interfaces;
using LANLADOR.ConduitApp.Droid.Services;
using LANLADOR.ConduitApp.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace LANLADOR.ConduitApp.Droid
{
    /// <summary>
    /// The activity Android starts: it sets up the services, the Bluetooth side and the Forms app.
    /// </summary>
    public class MainActivity : FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // The container and locator are set before any Register call, and every registration
            // comes before App.InitializeServices and new App(), which run last.
            App.Ioc = new SimpleIoc();
            ServiceLocator.SetLocatorProvider(() => App.Ioc);
            Forms.Init(this, savedInstanceState);

            App.Ioc.Register<IDialogService, DialogService>();
            App.Ioc.Register<IFileSaveInterface, FileSaveInterface>();
            App.Ioc.Register<IToastNotificationService, ToastNotificationService>();
            App.Ioc.Register<INotificationService, NotificationService>();
            App.Ioc.Register<IViewFileService, ViewFileService>();
            App.Ioc.Register<IHttpClientHandlerProvider, HttpClientHandlerProvider>();
            // Closing the app finishes this activity.
            App.CloseAppCommand = new Command(Finish);
            App.OpenWifiSettings = new Command(() => StartActivity(new Intent(Android.Provider.Settings.ActionWifiSettings)));

            App.RegisterServices();
            Bootloader.RegisterServices(this);
            App.InitializeServices();
            LoadApplication(new App());
        }

        public override void OnBackPressed()
        {
            // An open popup takes the back press; base.OnBackPressed runs only when the plugin
            // passes the press on.
            Rg.Plugins.Popup.Popup.SendBackPressed(base.OnBackPressed);
        }

        protected override void OnResume()
        {
            base.OnResume();
            App.AppIsInForeground = true;
            App.OnForegrounded();
            App.BluetoothDeviceManager.OnResume();
        }

        protected override void OnPause()
        {
            base.OnPause();
            App.AppIsInForeground = false;
            App.OnBackgrounded();
            App.BluetoothDeviceManager.OnPause();
        }
    }
}
