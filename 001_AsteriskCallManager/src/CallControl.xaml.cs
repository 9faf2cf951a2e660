/*
 * Code-behind for a call entry that reports clicks as a bubbling CallSelected routed event, so a
 * containing element can track which call is selected.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using AsteriskCallManager.Events;

namespace AsteriskCallManager
{
    /// <summary>
    /// Interaction logic for CallControl.xaml
    /// </summary>
    public partial class CallControl
    {
        /// <summary>
        /// Bubbles, so handlers on any ancestor of the control receive it.
        /// </summary>
        public static readonly RoutedEvent CallSelectedEvent = EventManager.RegisterRoutedEvent(
            name: "CallSelected",
            routingStrategy: RoutingStrategy.Bubble,
            handlerType: typeof(RoutedEventHandler),
            ownerType: typeof(CallControl));

        public CallControl()
        {
            InitializeComponent();
        }

        public event RoutedEventHandler CallSelected
        {
            add
            {
                AddHandler(CallSelectedEvent, value);
            }

            remove
            {
                RemoveHandler(CallSelectedEvent, value);
            }
        }

        private void This_MouseDown(object sender, MouseButtonEventArgs e)
        {
            var vm = (ICallViewModel)DataContext;
            // Clicking an already selected call sends null, which clears the selection; otherwise
            // the clicked call's view model is sent.
            RaiseEvent(new SelectedCallEventArgs(CallSelectedEvent, selectedCall: vm.IsSelected ? null : vm));
        }
    }
}
