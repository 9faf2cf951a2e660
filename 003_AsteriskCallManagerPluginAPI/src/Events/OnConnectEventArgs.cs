/*
 * Event data carrying the AMI socket that connected, fixed at construction.
 */
using System;

namespace AsteriskCallManagerPluginAPI.Events
{
    public class OnConnectEventArgs : EventArgs
    {
        public OnConnectEventArgs(IAMISocket socket)
        {
            Socket = socket;
        }

        public IAMISocket Socket { get; }
    }
}
