using System.Windows.Controls;

namespace AsteriskCallManager.MainWindow
{
    public partial class ConnectingUserControl : UserControl
    {
        /// <summary>
        /// Shown only while the ConnectingUserControlViewModel's AMIClient.IsConnecting is true;
        /// displays the server being connected to.
        /// </summary>
        public ConnectingUserControl()
        {
            InitializeComponent();
        }
    }
}
