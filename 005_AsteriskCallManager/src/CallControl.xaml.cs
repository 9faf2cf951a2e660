/*
 * A user control for one call. It declares a bubbling CallSelected routed event, so a parent
 * element can handle selection raised from any call control beneath it.
 */
using System.CodeDom;
using System.Windows;
using AsteriskCallManagerPluginAPI;

namespace AsteriskCallManager {
	public partial class CallControl : System.Windows.Controls.UserControl {
		public CallControl() {
			this.InitializeComponent();
		}

		#region RoutedEvent
		public static readonly RoutedEvent CallSelectedEvent = EventManager.RegisterRoutedEvent("CallSelected", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(CallControl));

		public event RoutedEventHandler CallSelected
		{
			add { AddHandler(CallSelectedEvent, value); }
			remove { RemoveHandler(CallSelectedEvent, value); }
		}
		#endregion

	}
}
