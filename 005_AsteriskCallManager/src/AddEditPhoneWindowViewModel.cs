using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Windows;
using AsteriskCallManager.Commands;
using AsteriskCallManagerPluginAPI;
using Newtonsoft.Json;

namespace AsteriskCallManager {
	public class AddEditPhoneWindowViewModel : ObservableObject {

		public ObservableCollection<AMIServer> Servers { get; set; } = new ();

		public DelegateParameterCommand<Window> SaveCommand { get; }
		public DelegateParameterCommand<Window> CancelCommand { get; }

		[Required]
		public string Name { get; set; }
		/// <summary>
		/// Starts as an empty server instead of null so bindings on its members have an object to
		/// read.
		/// </summary>
		public AMIServer Server { get; set; } = new ();
		[Required]
		public string Extension { get; set; }
	}
}
