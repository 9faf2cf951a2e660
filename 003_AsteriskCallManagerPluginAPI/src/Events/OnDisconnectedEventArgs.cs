using System;

namespace AsteriskCallManagerPluginAPI.Events
{
    /// <summary>
    /// UserRequestedDisconnect is true when the user asked to disconnect, false when the
    /// connection, the network or the login failed.
    /// </summary>
    public class OnDisconnectedEventArgs : EventArgs
    {
        public OnDisconnectedEventArgs(IAMISocket socket, string reason, bool userRequestedDisconnect = false)
        {
            Socket = socket;
            Reason = reason;
            UserRequestedDisconnect = userRequestedDisconnect;
        }

        public IAMISocket Socket { get; }
        public string Reason { get; }
        public bool UserRequestedDisconnect { get; }
    }
}
