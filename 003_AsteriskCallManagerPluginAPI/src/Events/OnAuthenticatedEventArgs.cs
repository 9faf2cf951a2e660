/*
 * Event data carrying the AMI socket that authenticated, fixed at construction.
 */
using System;

namespace AsteriskCallManagerPluginAPI.Events
{
    public class OnAuthenticatedEventArgs : EventArgs
    {
        public OnAuthenticatedEventArgs(IAMISocket socket)
        {
            Socket = socket;
        }

        public IAMISocket Socket { get; }
    }
}
