using System.Windows.Input;
using AsteriskCallManagerPluginAPI;
using Unity;

namespace AsteriskCallManager {
	public class CallControlViewModel : ObservableObject, ICallViewModel {
		public IAsteriskCall Call { get; }

		public bool IsSelected { get; set; }
		
		public ICommand MouseDownCommand { get; set; }
	}
}
