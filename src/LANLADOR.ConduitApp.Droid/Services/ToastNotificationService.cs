/*
 * Shows messages as Android toasts, briefly for Notify and for the long duration for NotifyFail.
 * Each toast is posted to the main thread, so callers return at once, before it appears.
 */
using Android.Widget;
using LANLADOR.AppKit.BTClassic.Android;
using LANLADOR.ConduitApp.Interfaces;
using Xamarin.Forms;

namespace LANLADOR.ConduitApp.Droid.Services
{
    public class ToastNotificationService : IToastNotificationService
    {
        public void Notify(string message)
        {
            Device.BeginInvokeOnMainThread(() => Toast.MakeText(Bootloader.Context, message, ToastLength.Short).Show());
        }

        public void NotifyFail(string message)
        {
            Device.BeginInvokeOnMainThread(() => Toast.MakeText(Bootloader.Context, message, ToastLength.Long).Show());
        }
    }
}
