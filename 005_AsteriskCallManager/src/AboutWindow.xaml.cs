/*
 * A window whose view model is injected by Unity and held as its DataContext.
 */
using Unity;

namespace AsteriskCallManager {
	public partial class AboutWindow : AsteriskCallManager.Windows.CustomWindow {
		public AboutWindow() {
			this.InitializeComponent();
		}

		[Dependency]
		public AboutWindowViewModel ViewModel
		{
			get
			{
				// A hard cast, so this throws if DataContext holds some other type.
				return (AboutWindowViewModel) DataContext;
			}
			set
			{
				DataContext = value;
			}
		}
	}
}
