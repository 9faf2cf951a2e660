using System.Collections.ObjectModel;
using AsteriskCallManager.Commands;
using AsteriskCallManagerPluginAPI;

namespace AsteriskCallManager {
    public class AddParticipantCallControlViewModel : ObservableObject {

		/// <summary>
		/// The command stays disabled until a call is passed in; the selected call joins the
		/// conference room of its own local channel.
		/// </summary>
		public DelegateParameterCommand<IAsteriskCall> AddToConferenceCommand { get; set; } = new DelegateParameterCommand<IAsteriskCall>(c =>
		   {
			   c.LocalChannel.PlaceCall(new ConferenceCallResource(c.LocalChannel.ConferenceRoom));
		   }, c => c != null);

		public ObservableCollection<IAsteriskCall> ActiveCalls { get; set; } = new ();
		public bool AsAdmin { get; set; }
		public ICallViewModel SelectedCall { get; set; }

	}
}
