/*
 * A single call-history row that, on mouse down, raises a bubbling CallSelected routed event. The
 * event carries its ICallViewModel, or null if that call is already selected.
 */
using AsteriskCallManager.Events;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace AsteriskCallManager
{
    public partial class CallHistoryControl : UserControl
    {
        /// <summary>
        /// Registered under the same name as the conference control's event, but owned by this
        /// type, so the two are distinct routed events.
        /// </summary>
        public static readonly RoutedEvent CallSelectedEvent =
            EventManager.RegisterRoutedEvent("CallSelected", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(CallHistoryControl));

        public event RoutedEventHandler CallSelected
        {
            add { AddHandler(CallSelectedEvent, value); }
            remove { RemoveHandler(CallSelectedEvent, value); }
        }

        public CallHistoryControl()
        {
            InitializeComponent();
        }

        private void This_MouseDown(object sender, MouseButtonEventArgs e)
        {
            var item = (ICallViewModel)DataContext;

            // A null payload asks handlers to deselect; the DataContext must implement
            // ICallViewModel or the cast throws.
            RaiseEvent(new SelectedCallEventArgs(CallSelectedEvent, item.IsSelected ? null : item));
        }
    }
}
