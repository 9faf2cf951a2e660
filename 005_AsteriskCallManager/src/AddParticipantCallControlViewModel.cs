using System.Collections.ObjectModel;
using AsteriskCallManager.Commands;
using AsteriskCallManagerPluginAPI;

namespace AsteriskCallManager {
    public class AddParticipantCallControlViewModel : ObservableObject {

		public AddParticipantCallControlViewModel(IAMIClient client) {
			ActiveCalls = client.ActiveCalls;
			AddToConferenceCommand = new DelegateParameterCommand<IAsteriskCall>(c =>
			   {
				   if (c is ICall call && SelectedCall?.Call is IConferenceCall conferenceCall)
					   client.AddParticipantToConference(call, conferenceCall.RoomNumber, AsAdmin);
			   }, c => c is ICall);
		}

		/// <summary>
		/// The command stays disabled until a two-party call is passed in; that call joins the
		/// room of the selected conference.
		/// </summary>
		public DelegateParameterCommand<IAsteriskCall> AddToConferenceCommand { get; set; }

		public ObservableCollection<IAsteriskCall> ActiveCalls { get; set; } = new ();
		public bool AsAdmin { get; set; }
		public ICallViewModel SelectedCall { get; set; }

	}
}
