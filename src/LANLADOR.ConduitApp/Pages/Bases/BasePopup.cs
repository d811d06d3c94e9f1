using System.Threading;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace LANLADOR.ConduitApp.Pages.Bases
{
    public class BasePopup : PopupPage
    {
        /// <summary>
        /// Shows the popup and, called off the main thread, waits there until it is closed, so the
        /// caller can read the answer from its view model afterwards.
        /// </summary>
        public void Show()
        {
            var closed = new ManualResetEventSlim();
            Disappearing += (sender, args) => closed.Set();
            Device.BeginInvokeOnMainThread(async () => await PopupNavigation.Instance.PushAsync(this));
            if (Device.IsInvokeRequired)
            {
                closed.Wait();
            }
        }
    }
}
