/*
 * Declares a bubbling CallSelected routed event owned by ConfCallControl, letting a conference
 * call control report a selection to its ancestors; the event wrapper maps subscription to
 * AddHandler and RemoveHandler.
 */
#nullable enable
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.CodeDom.Compiler;

namespace AsteriskCallManager
{
    public partial class ConfCallControl : UserControl
    {
        #region routed events

        /// <summary>
        /// Occurs when the call is selected
        /// </summary>
        public static readonly RoutedEvent CallSelectedEvent = EventManager.RegisterRoutedEvent("CallSelected", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ConfCallControl));

        public event RoutedEventHandler CallSelected
        {
            add { AddHandler(CallSelectedEvent, value); }
            remove { RemoveHandler(CallSelectedEvent, value); }
        }

        #endregion routed events
    }
}
