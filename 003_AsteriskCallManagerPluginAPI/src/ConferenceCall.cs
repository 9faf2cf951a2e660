/*
 * Models a conference room call that copies identity and timing from an existing call, holds
 * caller-ID lookup data, and keeps a two-way link with each participant. AddParticipant and
 * RemoveParticipant update both this call's Participants and the participant's own ConferenceCalls
 * list, so either side can find the other. RoomNumber and YouAreAdmin raise change notifications
 * through SetField, while the other added properties are plain auto-properties with none.
 */
using System;
using System.Collections.ObjectModel;

namespace AsteriskCallManagerPluginAPI
{
    public class ConferenceCall : AsteriskCall, IConferenceCall, IAsteriskCall
    {
        private string _roomNumber;
        private bool _isAdmin;

        public ConferenceCall(IAMIClient client) : base(client)
        {
            Participants = new ObservableCollection<IConferenceCaller>();
        }

        /// <summary>
        /// Copies the source call's channel, id, times and state; Participants starts empty and is
        /// not taken from the source call.
        /// </summary>
        public ConferenceCall(IAsteriskCall call) : base(call.Client)
        {
            Participants = new ObservableCollection<IConferenceCaller>();
            Channel = call.Channel;
            UniqueId = call.UniqueId;
            BeginTime = call.BeginTime;
            EndTime = call.EndTime;
            State = call.State;
        }

        public ObservableCollection<IConferenceCaller> Participants { get; set; }

        public string PictureUri { get; set; }
        public string CallerIdName { get; set; }
        public string CallerIdNum { get; set; }
        public CallerIdLookupResult SelectedCallerIdLookupResult { get; set; }
        public ObservableCollection<CallerIdLookupResult> CallerIdLookupResults { get; } = new ObservableCollection<CallerIdLookupResult>();
        public bool HasUserSelectedCallerId { get; set; }

        public string RoomNumber { get { return _roomNumber; } set { SetField(ref _roomNumber, value); } }

        public bool YouAreAdmin { get { return _isAdmin; } set { SetField(ref _isAdmin, value); } }

        /// <summary>
        /// A participant with a null Channel is ignored. The Contains checks mean repeated calls
        /// add nothing twice on either side of the link.
        /// </summary>
        public void AddParticipant(IConferenceCaller conferenceCaller)
        {
            if (conferenceCaller.Channel == null)
                return;

            if (!conferenceCaller.ConferenceCalls.Contains(this))
                conferenceCaller.ConferenceCalls.Add(this);

            if (!Participants.Contains(conferenceCaller))
                Participants.Add(conferenceCaller);
        }

        /// <summary>
        /// Removes both sides of the link; for a caller that is not in a list, Remove returns false
        /// and nothing changes.
        /// </summary>
        public void RemoveParticipant(IConferenceCaller conferenceCaller)
        {
            Participants.Remove(conferenceCaller);
            conferenceCaller.ConferenceCalls.Remove(this);
        }

        public override string ToString()
        {
            const string line = "================================================";
            var nl = Environment.NewLine;

            return line + nl
                + "                 CONF CALL                      " + nl
                + line + nl
                + "UniqueId: " + UniqueId + nl
                + "Channel: " + Channel + nl
                + "RoomNumber: " + RoomNumber + nl
                + $"Participant Count: {Participants.Count}" + nl
                + $"State: {State}" + nl
                + line + nl;
        }
    }
}
