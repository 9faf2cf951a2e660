using System.Windows.Controls;

namespace AsteriskCallManager.MainWindow
{
    public partial class ConnectingUserControl : UserControl
    {
        /// <summary>
        /// Shown only while the inherited DataContext's Visible flag is true; displays its
        /// AmiServerName.
        /// </summary>
        public ConnectingUserControl()
        {
            InitializeComponent();
        }
    }
}
