using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace AsteriskCallManager
{
    public partial class CallHistoryPopupControl : UserControl
    {
        /// <summary>
        /// Code-behind only loads the XAML; the popup is anchored to the toggle button in markup.
        /// </summary>
        public CallHistoryPopupControl()
        {
            InitializeComponent();
        }
    }
}
