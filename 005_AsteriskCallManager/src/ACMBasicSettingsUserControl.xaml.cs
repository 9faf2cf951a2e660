using System.Windows.Controls;

namespace AsteriskCallManager {
	public partial class ACMBasicSettingsUserControl : UserControl {
	}
}
