/*
 * Event arguments that carry a single flag, fixed at construction, saying whether the network is
 * available.
 */
using System;

namespace AsteriskCallManagerEngine
{
    public class NetworkStatusChangedArgs: EventArgs
    {
        public NetworkStatusChangedArgs(bool isAvailable)
        {
            IsAvailable = isAvailable;
        }
        public bool IsAvailable { get; }
    }
}
