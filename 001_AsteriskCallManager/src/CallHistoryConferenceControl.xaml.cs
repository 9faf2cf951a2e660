/*
 * A clickable conference entry in the call history that raises a bubbling CallSelected routed
 * event. The event carries the entry's bound call view model, or null when that call is already
 * selected, so a handler further up the tree can toggle selection.
 */
using AsteriskCallManager.Events;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace AsteriskCallManager
{
    public partial class CallHistoryConferenceControl : UserControl
    {
        /// <summary>
        /// Bubble routing lets one ancestor subscribe once for every entry instead of wiring each
        /// control.
        /// </summary>
        public static readonly RoutedEvent CallSelectedEvent =
            EventManager.RegisterRoutedEvent("CallSelected", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(CallHistoryConferenceControl));

        public event RoutedEventHandler CallSelected
        {
            add { AddHandler(CallSelectedEvent, value); }
            remove { RemoveHandler(CallSelectedEvent, value); }
        }

        public CallHistoryConferenceControl()
        {
            InitializeComponent();
        }

        private void This_MouseDown(object sender, MouseButtonEventArgs e)
        {
            var item = (ICallViewModel)DataContext;

            // Sending null for an already selected item lets a second click clear the selection; a
            // DataContext that is not an ICallViewModel makes the cast throw.
            RaiseEvent(new SelectedCallEventArgs(CallSelectedEvent, item.IsSelected ? null : item));
        }
    }
}
