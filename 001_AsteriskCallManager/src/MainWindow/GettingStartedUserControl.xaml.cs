using System.Diagnostics;
using System.Windows.Controls;
using System.Windows.Navigation;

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

        // Outside a navigation host a Hyperlink does not open its address by itself.
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
        }
    }
}
