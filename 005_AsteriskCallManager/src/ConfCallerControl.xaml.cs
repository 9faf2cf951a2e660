/*
 * Declares a bubbling CallSelected routed event owned by ConfCallerControl, so a participant row
 * can report selection upward; the event wrapper maps handler subscription to AddHandler and
 * RemoveHandler.
 */
#nullable enable
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;

namespace AsteriskCallManager
{
    public partial class ConfCallerControl : UserControl
    {
        #region routed events

        /// <summary>
        /// Occurs when the call is selected
        /// </summary>
        public static readonly RoutedEvent CallSelectedEvent = EventManager.RegisterRoutedEvent("CallSelected", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ConfCallerControl));

        public event RoutedEventHandler CallSelected
        {
            add { AddHandler(CallSelectedEvent, value); }
            remove { RemoveHandler(CallSelectedEvent, value); }
        }

        #endregion routed events
    }
}
