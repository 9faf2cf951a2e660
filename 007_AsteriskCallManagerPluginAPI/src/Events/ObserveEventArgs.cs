/*
 * Event argument types: a generic old and new value pair held in public settable fields, and a
 * holder for one call set at construction.
 */
using System;

namespace AsteriskCallManagerPluginAPI.Events
{
    public class ObserveEventArgs<T> : EventArgs
    {
        public T NewValue;
        public T OldValue;
    }

    public class CallEventArgs : EventArgs
    {
        public IAsteriskCall Call;

        public CallEventArgs(IAsteriskCall call)
        {
            Call = call;
        }
    }
}
