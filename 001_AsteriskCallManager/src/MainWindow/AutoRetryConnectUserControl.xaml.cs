using System.Windows.Controls;

namespace AsteriskCallManager.MainWindow
{
    public partial class AutoRetryConnectUserControl : UserControl
    {
        /// <summary>
        /// Visibility follows the inherited DataContext's Visible flag, so this shows only while
        /// that flag is true.
        /// </summary>
        public AutoRetryConnectUserControl()
        {
            InitializeComponent();
        }
    }
}
