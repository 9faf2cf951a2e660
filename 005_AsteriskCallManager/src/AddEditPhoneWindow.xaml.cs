/*
 * Code-behind for the phone add/edit window; it only loads its XAML.
 */
namespace AsteriskCallManager {
	public partial class AddEditPhoneWindow : AsteriskCallManager.Windows.CustomWindow {
		public AddEditPhoneWindow() {
			this.InitializeComponent();
		}
	}
}
