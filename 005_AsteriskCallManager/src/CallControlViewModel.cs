/*
 * Wraps one call for display. Only IsSelected raises change notification, through SetField, so
 * bindings see selection changes.
 */
using System.Windows.Input;
using AsteriskCallManagerPluginAPI;
using Unity;

namespace AsteriskCallManager {
	public class CallControlViewModel : ObservableObject, ICallViewModel {
		private bool _isSelected;

		public CallControlViewModel(IAsteriskCall call) {
			Call = call;
		}

		public IAsteriskCall Call { get; }

		public bool IsSelected { get => _isSelected; set => SetField(ref _isSelected, value); }
		
		public ICommand MouseDownCommand { get; set; }
	}
}
