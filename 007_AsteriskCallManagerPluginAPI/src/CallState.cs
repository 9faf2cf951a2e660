namespace AsteriskCallManagerPluginAPI
{
    /// <summary>
    /// Represents the Asterisk state of a call
    /// </summary>
    public class CallState
    {
        /// <summary>
        /// The state Id.
        /// Down = 0
        /// Rsrved = 1
        /// OffHook = 2
        /// Dialing = 3
        /// Ringing = 4
        /// Ring+Up = 5
        /// Up = 6
        /// Busy = 7
        /// DialingOffhook = 8
        /// PreRing = 9
        /// </summary>
        public int Id { get; }

        /// <summary>
        /// The State name
        /// </summary>
        public string Name { get; }
        
        /// <summary>
        /// Friendly name of the call state
        /// </summary>
        public string FriendlyName { get; }

        public override string ToString()
            => $"Name: {Name}, Id: {Id}, Friendly Name: {FriendlyName}";
    }
}
