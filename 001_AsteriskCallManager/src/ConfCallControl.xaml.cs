using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using AsteriskCallManager.Events;
using Unity;

namespace AsteriskCallManager
{
    /// <summary>
    /// Logique d'interaction pour ConfCallControl.xaml
    /// </summary>
    public partial class ConfCallControl : UserControl
    {
        // RoutedEvent
        public static readonly RoutedEvent CallSelectedEvent = EventManager.RegisterRoutedEvent("CallSelected", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ConfCallControl));

        // ctor
        public ConfCallControl()
        {
            // Loads the XAML, which wires the Border's MouseDown to Border_MouseDown.
            this.InitializeComponent();
            // A participant's CallSelected, raised in the items template, is relayed as this control's own.
            this.AddHandler(ConfCallerControl.CallSelectedEvent, new RoutedEventHandler(this.ConfCallerControl_CallSelected));
        }

        // CallSelected
        public event RoutedEventHandler CallSelected
        {
            // Stores handlers on the routed event so the event bubbles up to the parent view.
            add { this.AddHandler(CallSelectedEvent, value); }
            remove { this.RemoveHandler(CallSelectedEvent, value); }
        }

        // Border_MouseDown
        private void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Throws if the DataContext is not an ICallViewModel, and fails when it is null.
            var vm = (ICallViewModel)this.DataContext;
            // Sends null when the call is already selected, so a second click clears the
            // selection.
            this.RaiseEvent(new SelectedCallEventArgs(CallSelectedEvent, vm.IsSelected ? null : vm));
        }

        // ConfCallerControl_CallSelected
        private void ConfCallerControl_CallSelected(object sender, RoutedEventArgs e)
        {
            // Relays a participant's selection as this control's own CallSelected event, keeping
            // its view model, which may be null.
            var args = (SelectedCallEventArgs)e;
            this.RaiseEvent(new SelectedCallEventArgs(CallSelectedEvent, args.CallViewModel));
        }
    }
}
