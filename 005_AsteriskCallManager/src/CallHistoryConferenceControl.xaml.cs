/*
 * Registers a bubbling CallSelected routed event for the call-history conference control, so a
 * selection raised on it travels up the element tree and ancestors can handle it in one place.
 */
#nullable enable
using System.Windows;
using System.Windows.Controls;
using System.CodeDom.Compiler;
using AsteriskCallManagerPluginAPI.Utils;

namespace AsteriskCallManager
{
    public partial class CallHistoryConferenceControl : UserControl
    {
        #region routed events

        /// <summary>
        /// Occurs when the call is selected
        /// </summary>
        public static readonly RoutedEvent CallSelectedEvent = EventManager.RegisterRoutedEvent("CallSelected", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(CallHistoryConferenceControl));

        /// <summary>
        /// Wrapper that lets handlers attach with ordinary event syntax.
        /// </summary>
        public event RoutedEventHandler CallSelected
        {
            add { AddHandler(CallSelectedEvent, value); }
            remove { RemoveHandler(CallSelectedEvent, value); }
        }

        #endregion routed events
    }
}
