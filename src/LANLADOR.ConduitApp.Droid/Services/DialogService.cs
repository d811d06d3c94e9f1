/*
 * Shows MvvmLight dialog requests as Forms alerts on the main page, sent to the main thread so any
 * thread can call them. Each one-button variant passes through Alert, and the two-button one
 * returns the user's choice.
 */
using System;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Views;
using Xamarin.Forms;

namespace LANLADOR.ConduitApp.Droid.Services
{
    /// <summary>
    /// Message boxes as Forms alerts on the page that is shown.
    /// </summary>
    public class DialogService : IDialogService
    {
        public Task ShowError(string message, string title, string buttonText, Action afterHideCallback)
        {
            return Alert(message, title, buttonText, afterHideCallback);
        }

        public Task ShowError(Exception error, string title, string buttonText, Action afterHideCallback)
        {
            // Only the exception's message is shown.
            return Alert(error.Message, title, buttonText, afterHideCallback);
        }

        public Task ShowMessage(string message, string title)
        {
            return Alert(message, title, "OK", null);
        }

        public Task ShowMessage(string message, string title, string buttonText, Action afterHideCallback)
        {
            return Alert(message, title, buttonText, afterHideCallback);
        }

        public async Task<bool> ShowMessage(string message, string title, string buttonConfirmText, string buttonCancelText, Action<bool> afterHideCallback)
        {
            // The result is true when the confirm button was chosen, and the callback gets that
            // same value before the task completes.
            var confirmed = await Device.InvokeOnMainThreadAsync(() => Application.Current.MainPage.DisplayAlert(title, message, buttonConfirmText, buttonCancelText));
            afterHideCallback?.Invoke(confirmed);
            return confirmed;
        }

        public Task ShowMessageBox(string message, string title)
        {
            return Alert(message, title, "OK", null);
        }

        /// <summary>
        /// The callback, if there is one, runs only after the alert is dismissed, on whatever
        /// thread the await resumes on.
        /// </summary>
        private static async Task Alert(string message, string title, string buttonText, Action afterHideCallback)
        {
            await Device.InvokeOnMainThreadAsync(() => Application.Current.MainPage.DisplayAlert(title, message, buttonText));
            afterHideCallback?.Invoke();
        }
    }
}
