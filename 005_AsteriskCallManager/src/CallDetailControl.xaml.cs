using System.Windows;
using System.Windows.Controls;

namespace AsteriskCallManager {
    /// <summary>
    /// Interaction logic for CallDetailControl.xaml
    /// </summary>
    public partial class CallDetailControl : UserControl {
    }
}
