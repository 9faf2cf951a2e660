using System.Windows.Controls;

namespace AsteriskCallManager.MainWindow
{
    public partial class AutoRetryConnectUserControl : UserControl
    {
        /// <summary>
        /// Visibility follows the AutoRetryConnectUserControlViewModel's Visibility, so this shows
        /// only while a retry after an unrequested disconnect is pending.
        /// </summary>
        public AutoRetryConnectUserControl()
        {
            InitializeComponent();
        }
    }
}
