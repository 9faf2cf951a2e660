/*
 * Wraps the platform's network availability check. IsAvailable queries it on every read. The
 * static constructor relays each NetworkAvailabilityChanged notification to AvailabilityChanged,
 * passing a null sender.
 */
using System;
using System.Net.NetworkInformation;

namespace AsteriskCallManagerEngine
{
    public static class NetworkStatus
    {
        static NetworkStatus()
        {
            NetworkChange.NetworkAvailabilityChanged += (s, e) =>
                AvailabilityChanged?.Invoke(null, new NetworkStatusChangedArgs(e.IsAvailable));
        }

        public static event NetworkStatusChangedHandler AvailabilityChanged;

        public static bool IsAvailable => NetworkInterface.GetIsNetworkAvailable();
    }

    public delegate void NetworkStatusChangedHandler(object sender, NetworkStatusChangedArgs e);
}
