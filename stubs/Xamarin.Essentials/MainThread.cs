// Stand-in for Xamarin.Essentials MainThread: work goes to the Forms main thread that Forms.Init set up.
using System;
using Xamarin.Forms;

namespace Xamarin.Essentials
{
    public static class MainThread
    {
        /// <summary>Hands the action to Device.BeginInvokeOnMainThread (throws, as Forms does, before Forms.Init).</summary>
        public static void BeginInvokeOnMainThread(Action action) => Device.BeginInvokeOnMainThread(action);
    }
}
