/*
 * Abstracts device network state through Xamarin.Essentials types: current access, active
 * connection profiles, and a change event.
 */
using System;
using System.Collections.Generic;
using Xamarin.Essentials;
namespace LANLADOR.AppKit.Core
{
    public interface IConnectivity
    {
        event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;
        bool HasInternetAccess { get; }
        NetworkAccess NetworkAccess { get; }
        IEnumerable<ConnectionProfile> Profiles { get; }
    }
}
