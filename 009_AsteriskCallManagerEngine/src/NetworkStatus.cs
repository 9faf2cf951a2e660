using System;

namespace AsteriskCallManagerEngine
{
    public static class NetworkStatus
    {
        /// <summary>
        /// Static event: a subscriber stays referenced for the life of the process until it
        /// unsubscribes.
        /// </summary>
        public static event NetworkStatusChangedHandler AvailabilityChanged;

        public static bool IsAvailable { get; }
    }

    public delegate void NetworkStatusChangedHandler(object sender, NetworkStatusChangedArgs e);

    public class NetworkStatusChangedArgs : EventArgs
    {
        public bool IsAvailable { get; }
    }
}
