/*
 * Registers a bubbling CallSelected routed event owned by the call-history control; raising it
 * lets an enclosing list or popup catch the selection as it bubbles up the tree.
 */
#nullable enable
using System.Windows;
using System.Windows.Controls;
using System.CodeDom.Compiler;
using AsteriskCallManagerPluginAPI.Utils;
using AsteriskCallManagerPluginAPI;

namespace AsteriskCallManager
{
    public partial class CallHistoryControl : UserControl
    {
        #region routed events

        /// <summary>
        /// Occurs when the call is selected
        /// </summary>
        public static readonly RoutedEvent CallSelectedEvent = EventManager.RegisterRoutedEvent("CallSelected", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(CallHistoryControl));

        /// <summary>
        /// Forwards += and -= to AddHandler and RemoveHandler for the registered event.
        /// </summary>
        public event RoutedEventHandler CallSelected
        {
            add { AddHandler(CallSelectedEvent, value); }
            remove { RemoveHandler(CallSelectedEvent, value); }
        }

        #endregion routed events
    }
}
