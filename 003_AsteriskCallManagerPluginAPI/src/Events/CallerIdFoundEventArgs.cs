/*
 * Pairs a call with the caller ID contact found for it.
 */
using System;

namespace AsteriskCallManagerPluginAPI.Events
{
    public class CallerIdFoundEventArgs : EventArgs
    {
        public ICall Call { get; set; }
        public CallerIdLookupResult Result { get; set; }
    }
}
