/*
 * Wraps Xamarin.Essentials connectivity behind the app's IConnectivity. Each platform change is
 * re-raised as this class's own event and also sent on the app messenger as
 * ConnectivityChangedMessage. The boolean properties read App.Connectivity, while NetworkAccess
 * and Profiles read Essentials directly.
 */
using LANLADOR.AppKit.Core;
using LANLADOR.ConduitApp.Messages;
using ConduitApp;
using System;
using System.Collections.Generic;
using Xamarin.Essentials;

namespace LANLADOR.ConduitApp.Services
{
    public class Connectivity : IConnectivity
    {
        public Connectivity()
        {
            // Subscribing in the constructor means events flow as soon as the object exists; Init
            // adds nothing.
            Xamarin.Essentials.Connectivity.ConnectivityChanged += OnConnectivityChanged;
        }

        public event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;

        /// <summary>
        /// Only Local and None are excluded, so Unknown and ConstrainedInternet also count as
        /// internet access.
        /// </summary>
        public bool HasInternetAccess => App.Connectivity.NetworkAccess != Xamarin.Essentials.NetworkAccess.Local &&
                                          App.Connectivity.NetworkAccess != Xamarin.Essentials.NetworkAccess.None;

        public bool HasLocalNetworkAccess => App.Connectivity.NetworkAccess != Xamarin.Essentials.NetworkAccess.None;

        public bool HasNoNetworkAccess => App.Connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.None;

        public NetworkAccess NetworkAccess => Xamarin.Essentials.Connectivity.NetworkAccess;

        public IEnumerable<ConnectionProfile> Profiles => Xamarin.Essentials.Connectivity.ConnectionProfiles;

        /// <summary>
        /// True for every access level other than Unknown.
        /// </summary>
        public bool UnknownAccess => App.Connectivity.NetworkAccess != Xamarin.Essentials.NetworkAccess.Unknown;

        public void Init()
        {
        }

        private void OnConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            // Listeners get the original sender and event args, and the messenger copy carries the
            // same args.
            ConnectivityChanged?.Invoke(sender, e);
            var message = new ConnectivityChangedMessage();
            message.args = e;
            App.Messenger.Send(message);
        }
    }
}
