using System.Windows;

namespace AsteriskCallManager.Events
{
    /// <summary>
    /// Raised as a call list entry is clicked; a null CallViewModel deselects.
    /// </summary>
    public class SelectedCallEventArgs : RoutedEventArgs
    {
        public SelectedCallEventArgs(RoutedEvent routedEvent, ICallViewModel selectedCall) : base(routedEvent)
        {
            CallViewModel = selectedCall;
        }

        public ICallViewModel CallViewModel { get; }
    }
}
