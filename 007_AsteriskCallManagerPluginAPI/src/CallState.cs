using System.Collections.Generic;

namespace AsteriskCallManagerPluginAPI
{
    /// <summary>
    /// Represents the Asterisk state of a call. The values up to 9 are the AMI ChannelState ids:
    /// Down = 0, Rsrvd = 1, OffHook = 2, Dialing = 3, Ring = 4, Ringing = 5, Up = 6, Busy = 7,
    /// DialingOffhook = 8, PreRing = 9. Hold and Holding are the program's own.
    /// </summary>
    public enum CallState
    {
        Down = 0,
        Rsrvd = 1,
        OffHook = 2,
        Dialing = 3,
        Ring = 4,
        Ringing = 5,
        Up = 6,
        Busy = 7,
        DialingOffhook = 8,
        PreRing = 9,
        /// <summary>
        /// Hold and Holding lie far above the AMI ids 0–9, so they cannot collide with a channel
        /// state.
        /// </summary>
        Hold = 100,
        Holding = 101
    }

    /// <summary>
    /// The call states as constants, the map from AMI ChannelState ids, and the state's names.
    /// </summary>
    public static class CallStates
    {
        public const CallState Down = CallState.Down;
        public const CallState Ringing = CallState.Ringing;
        public const CallState Up = CallState.Up;
        public const CallState Hold = CallState.Hold;
        public const CallState Holding = CallState.Holding;

        /// <summary>
        /// Covers only ids 0–9; indexing with any other id, including 100 or 101, throws
        /// KeyNotFoundException, so use TryGetValue for ids from the server.
        /// </summary>
        public static IDictionary<int, CallState> StatesById { get; } = new Dictionary<int, CallState>
        {
            { 0, CallState.Down }, { 1, CallState.Rsrvd }, { 2, CallState.OffHook }, { 3, CallState.Dialing },
            { 4, CallState.Ring }, { 5, CallState.Ringing }, { 6, CallState.Up }, { 7, CallState.Busy },
            { 8, CallState.DialingOffhook }, { 9, CallState.PreRing }
        };

        /// <summary>
        /// Extension members, used as state.Id, state.Name or state.FriendlyName; Hold reads "On
        /// Hold", which AsteriskCall matches in upper case, while Holding and Ringing keep their
        /// enum names.
        /// </summary>
        extension(CallState state)
        {
            /// <summary>
            /// The state Id.
            /// </summary>
            public int Id => (int)state;

            /// <summary>
            /// The State name
            /// </summary>
            public string Name => state.ToString();

            /// <summary>
            /// Friendly name of the call state
            /// </summary>
            public string FriendlyName => state switch
            {
                CallState.Rsrvd => "Reserved",
                CallState.OffHook => "Off Hook",
                CallState.DialingOffhook => "Dialing Off Hook",
                CallState.PreRing => "Pre-Ring",
                CallState.Hold => "On Hold",
                _ => state.ToString()
            };
        }
    }
}
