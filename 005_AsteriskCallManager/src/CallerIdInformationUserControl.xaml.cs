using System.Windows;
using System.Windows.Controls;

namespace AsteriskCallManager {
    /// <summary>
    /// Interaction logic for CallerIdInformationUserControl.xaml
    /// </summary>
    public partial class CallerIdInformationUserControl : UserControl {
    }
}
