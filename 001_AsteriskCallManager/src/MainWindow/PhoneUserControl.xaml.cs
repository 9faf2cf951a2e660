using System.Windows.Controls;

namespace AsteriskCallManager.MainWindow
{
    /// <summary>
    /// One phone of the phone selector; its DataContext is a PhoneUserControlViewModel.
    /// </summary>
    public partial class PhoneUserControl : UserControl
    {
        public PhoneUserControl()
        {
            InitializeComponent();
        }
    }
}
