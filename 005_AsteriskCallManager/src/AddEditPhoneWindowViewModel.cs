/*
 * Fills the phone editor from an existing phone, or with defaults for a new one. Saving copies the
 * fields back, adds a new phone to the phone list and writes the list to disk before closing the
 * window.
 */
using System.Collections.ObjectModel;
using System.Linq;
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
		public AMIServer Server { get; set; } = new ();
		[Required]
		public string Extension { get; set; }
		public PhoneProtocols Protocol { get; set; }
		public bool AutoConnect { get; set; }

		/// <summary>
		/// A null phone adds a new one; otherwise its fields are edited in place. Saving needs a
		/// name, an extension and one of the listed servers.
		/// </summary>
		public AddEditPhoneWindowViewModel(Phone phone, IPhoneManager phoneManager, IServerManager serverManager) {
			Servers = serverManager.Servers;
			Name = phone?.Name;
			Extension = phone?.Extension;
			Protocol = phone?.Protocol ?? PhoneProtocols.SIP;
			AutoConnect = phone?.AutoConnect ?? false;
			// Falls back to the first known server; with no servers, it keeps the blank server
			// made by the initializer.
			Server = phone?.Server ?? serverManager.Servers.FirstOrDefault() ?? Server;

			SaveCommand = new DelegateParameterCommand<Window>(async window => {
				// With no servers, the blank Server is not in Servers, so save does nothing and
				// the window stays open.
				if (string.IsNullOrWhiteSpace(Name) || string.IsNullOrWhiteSpace(Extension) || !Servers.Contains(Server))
					return;

				var target = phone ?? new Phone();
				target.Name = Name;
				target.Extension = Extension;
				target.Protocol = Protocol;
				target.AutoConnect = AutoConnect;
				target.Server = Server;
				// Only a new phone is added; an edited phone is already in the list and is changed
				// in place.
				if (phone is null)
					phoneManager.Phones.Add(target);
				await phoneManager.SaveToDiskAsync();
				// The window closes only after the disk write has finished.
				window?.Close();
			});
			CancelCommand = new DelegateParameterCommand<Window>(window => window?.Close());
		}
	}
}
