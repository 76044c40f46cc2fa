// Stand-in for Xamarin.Essentials: Connectivity. It reports the real network state of this machine: Internet when an
// interface other than loopback is up and has a gateway, Local when one is up without a gateway, None otherwise.
// ConnectivityChanged is raised on the main thread when that state changes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using Xamarin.Forms;

namespace Xamarin.Essentials
{
    public enum NetworkAccess { Unknown, None, Local, Internet }

    public enum ConnectionProfile { Unknown, Bluetooth, Cellular, Ethernet, WiFi }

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

    public static class Connectivity
    {
        static EventHandler<ConnectivityChangedEventArgs> changed;
        static NetworkAccess last;

        // Host-facing: the start's "network off" takes the device off the network (None), "network on" gives it back
        // (null: this machine's state); ConnectivityChanged tells the app.
        public static NetworkAccess? Switched
        {
            get => switched;
            set
            {
                switched = value;
                OnAddressChanged(null, EventArgs.Empty);
            }
        }

        static NetworkAccess? switched;

        public static NetworkAccess NetworkAccess
        {
            get
            {
                if (switched is NetworkAccess access) return access;
                var up = Up().ToList();
                if (up.Count == 0) return NetworkAccess.None;
                return up.Any(n => n.GetIPProperties().GatewayAddresses.Count > 0) ? NetworkAccess.Internet : NetworkAccess.Local;
            }
        }

        public static IEnumerable<ConnectionProfile> ConnectionProfiles =>
            Up().Select(n => n.NetworkInterfaceType == NetworkInterfaceType.Wireless80211 ? ConnectionProfile.WiFi
                : n.NetworkInterfaceType == NetworkInterfaceType.Ethernet ? ConnectionProfile.Ethernet : ConnectionProfile.Unknown)
                .Distinct().ToList();

        public static event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged
        {
            add
            {
                if (changed == null)
                {
                    last = NetworkAccess;
                    NetworkChange.NetworkAddressChanged += OnAddressChanged;
                }
                changed += value;
            }
            remove
            {
                changed -= value;
                if (changed == null) NetworkChange.NetworkAddressChanged -= OnAddressChanged;
            }
        }

        static IEnumerable<NetworkInterface> Up() =>
            NetworkInterface.GetAllNetworkInterfaces().Where(n => n.OperationalStatus == OperationalStatus.Up
                && n.NetworkInterfaceType != NetworkInterfaceType.Loopback);

        static void OnAddressChanged(object sender, EventArgs e)
        {
            var access = NetworkAccess;
            if (access == last) return;
            last = access;
            var args = new ConnectivityChangedEventArgs(access, ConnectionProfiles);
            Device.BeginInvokeOnMainThread(() => changed?.Invoke(null, args));
        }
    }
}
