using System.Windows.Controls;
using Unity;

namespace AsteriskCallManager {
	public partial class ACMBasicSettingsUserControl : UserControl {
		public ACMBasicSettingsUserControl() {
			InitializeComponent();
		}

		/// <summary>
		/// Built up by the options window's opener, and held as the DataContext.
		/// </summary>
		[Dependency]
		public ACMBasicSettingsUserControlViewModel ViewModel {
			get { return DataContext as ACMBasicSettingsUserControlViewModel; }
			set { DataContext = value; }
		}
	}
}
