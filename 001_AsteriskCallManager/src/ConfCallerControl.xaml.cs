/*
 * A user control that, on a mouse press, raises the bubbling CallSelected routed event carrying
 * its DataContext call view model, or null when that call is already selected, so parents can
 * toggle selection.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using AsteriskCallManager.Events;

namespace AsteriskCallManager
{
    /// <summary>
    /// Logique d'interaction pour ConfCallerControl.xaml
    /// </summary>
    public partial class ConfCallerControl : UserControl
    {
        // RoutedEvent
        public static readonly RoutedEvent CallSelectedEvent = EventManager.RegisterRoutedEvent("CallSelected", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ConfCallerControl));

        // ctor
        public ConfCallerControl()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Get the CallSelected event
        /// </summary>
        public event RoutedEventHandler CallSelected
        {
            add { this.AddHandler(CallSelectedEvent, value); }
            remove { this.RemoveHandler(CallSelectedEvent, value); }
        }

        // This_MouseDown
        private void This_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The DataContext must be an ICallViewModel; any other object makes this cast throw.
            var vm = (ICallViewModel)this.DataContext;
            // An already selected call sends null, so a second click deselects rather than
            // reselects.
            this.RaiseEvent(new SelectedCallEventArgs(CallSelectedEvent, vm.IsSelected ? null : vm));
        }
    }
}
