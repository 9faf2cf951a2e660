using AsteriskCallManager.Events;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace AsteriskCallManager
{
    public partial class CallHistoryPopupControl : UserControl
    {
        /// <summary>
        /// Code-behind loads the XAML and hands a history entry's selection to the view model;
        /// the popup is anchored to the toggle button in markup.
        /// </summary>
        public CallHistoryPopupControl()
        {
            InitializeComponent();
        }

        private void CallHistory_CallSelected(object sender, RoutedEventArgs e)
        {
            (DataContext as CallHistoryPopupControlViewModel)?.CallSelected(sender, (SelectedCallEventArgs)e);
        }
    }
}
