// Stand-in for Xamarin.Essentials Connectivity: the network state from CONDUITAPP_NETWORK, changeable at run time, and its types.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Xamarin.Essentials
{
    public enum NetworkAccess
    {
        Unknown = 0,
        None = 1,
        Local = 2,
        ConstrainedInternet = 3,
        Internet = 4
    }

    public enum ConnectionProfile
    {
        Unknown = 0,
        Bluetooth = 1,
        Cellular = 2,
        Ethernet = 3,
        WiFi = 4
    }

    public class ConnectivityChangedEventArgs : EventArgs
    {
        public ConnectivityChangedEventArgs(NetworkAccess access, IEnumerable<ConnectionProfile> connectionProfiles)
        {
            NetworkAccess = access;
            ConnectionProfiles = connectionProfiles;
        }

        public NetworkAccess NetworkAccess { get; }

        public IEnumerable<ConnectionProfile> ConnectionProfiles { get; }
    }

    /// <summary>
    /// The network as the app sees it. It starts from the environment variable CONDUITAPP_NETWORK, a
    /// <see cref="Xamarin.Essentials.NetworkAccess"/> name ("Internet" when unset, "None", "Local",
    /// "ConstrainedInternet", "Unknown"); a test or host changes it with <see cref="SetNetworkAccess"/>.
    /// </summary>
    public static class Connectivity
    {
        public const string Variable = "CONDUITAPP_NETWORK";

        private static readonly object Gate = new object();
        private static bool loaded;
        private static NetworkAccess access;
        private static ConnectionProfile[] profiles;

        /// <summary>Raised (on the thread that called SetNetworkAccess) when the access or the profiles change.</summary>
        public static event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;

        public static NetworkAccess NetworkAccess
        {
            get
            {
                lock (Gate)
                {
                    Load();
                    return access;
                }
            }
        }

        public static IEnumerable<ConnectionProfile> ConnectionProfiles
        {
            get
            {
                lock (Gate)
                {
                    Load();
                    return profiles.ToArray();
                }
            }
        }

        /// <summary>
        /// Changes the network state and raises <see cref="ConnectivityChanged"/> if anything changed. Without
        /// profiles: none for None, Unknown for Unknown, else WiFi (the phone is on Wi-Fi).
        /// </summary>
        public static void SetNetworkAccess(NetworkAccess networkAccess, IEnumerable<ConnectionProfile> connectionProfiles = null)
        {
            ConnectivityChangedEventArgs changed = null;
            lock (Gate)
            {
                Load();
                var newProfiles = (connectionProfiles ?? DefaultProfiles(networkAccess)).ToArray();
                if (networkAccess != access || !newProfiles.SequenceEqual(profiles))
                {
                    access = networkAccess;
                    profiles = newProfiles;
                    changed = new ConnectivityChangedEventArgs(access, profiles.ToArray());
                }
            }
            if (changed != null)
            {
                ConnectivityChanged?.Invoke(null, changed);
            }
        }

        private static void Load()
        {
            if (loaded)
            {
                return;
            }
            var setting = Environment.GetEnvironmentVariable(Variable);
            if (string.IsNullOrWhiteSpace(setting))
            {
                access = NetworkAccess.Internet;
            }
            else if (!Enum.TryParse(setting.Trim(), true, out access) || !Enum.IsDefined(typeof(NetworkAccess), access))
            {
                throw new InvalidOperationException(
                    $"{Variable}='{setting}' is not one of {string.Join(", ", Enum.GetNames(typeof(NetworkAccess)))}.");
            }
            profiles = DefaultProfiles(access).ToArray();
            loaded = true;
        }

        private static IEnumerable<ConnectionProfile> DefaultProfiles(NetworkAccess networkAccess)
        {
            switch (networkAccess)
            {
                case NetworkAccess.None:
                    return new ConnectionProfile[0];
                case NetworkAccess.Unknown:
                    return new[] { ConnectionProfile.Unknown };
                default:
                    return new[] { ConnectionProfile.WiFi };
            }
        }
    }
}
