using System.Windows.Controls;

namespace AsteriskCallManager {
    /// <summary>
    /// Interaction logic for AddParticipantCallControl.xaml
    /// </summary>
    public partial class AddParticipantCallControl : UserControl {
        public AddParticipantCallControl() {
            InitializeComponent();
        }
    }
}
