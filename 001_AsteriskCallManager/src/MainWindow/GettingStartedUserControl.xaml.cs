using System.Windows.Controls;

namespace AsteriskCallManager.MainWindow
{
    public partial class GettingStartedUserControl : UserControl
    {
        /// <summary>
        /// Holds no logic; the support links and icon come entirely from markup.
        /// </summary>
        public GettingStartedUserControl()
        {
            InitializeComponent();
        }
    }
}
