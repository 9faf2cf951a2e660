/*
 * Represents one member of a conference: it copies identity and timing from an existing call,
 * tracks mute, talking, admin and own-phone flags that raise change notifications through
 * SetField, and lists the conferences it belongs to. ConferenceCall fills ConferenceCalls from its
 * side when participants are added or removed. Kicking is handed to the client with this caller as
 * the target.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace AsteriskCallManagerPluginAPI
{
    public class ConferenceCaller : Call, IConferenceCaller, ICall, IAsteriskCall
    {
        private bool _isMyPhone;
        private bool _isAdmin;
        private bool _isMuted;
        private bool _isTalking;

        public ConferenceCaller(IAMIClient client) : base(client)
        {
            ConferenceCalls = new ObservableCollection<IConferenceCall>();
        }

        /// <summary>
        /// Copies channel, id, times and state from the source; caller-ID fields are not copied,
        /// and ConferenceCalls starts empty.
        /// </summary>
        public ConferenceCaller(IAsteriskCall call) : base(call.Client)
        {
            Channel = call.Channel;
            UniqueId = call.UniqueId;
            BeginTime = call.BeginTime;
            EndTime = call.EndTime;
            State = call.State;
            ConferenceCalls = new ObservableCollection<IConferenceCall>();
        }

        public ObservableCollection<IConferenceCall> ConferenceCalls { get; set; }

        public bool IsMyPhone { get { return _isMyPhone; } set { SetField(ref _isMyPhone, value); } }

        public bool IsAdmin { get { return _isAdmin; } set { SetField(ref _isAdmin, value); } }

        public bool IsMuted { get { return _isMuted; } set { SetField(ref _isMuted, value); } }

        public bool IsTalking { get { return _isTalking; } set { SetField(ref _isTalking, value); } }

        /// <summary>
        /// Callers can await the kick and see its exceptions.
        /// </summary>
        public async Task KickAsync()
        {
            // The client performs the kick, and this method adds no handling of its own.
            await Client.KickAsync(this);
        }

        public override string ToString()
        {
            const string line = "================================================";
            var nl = Environment.NewLine;

            return line + nl
                + "                 CONFERENCE CALLER              " + nl
                + line + nl
                + "UniqueId: " + UniqueId + nl
                + "Channel: " + Channel + nl
                + "CallerIDName: " + CallerIdName + nl
                + "CallerIDNum: " + CallerIdNum + nl
                + $"IsMuted: {IsMuted}" + nl
                + $"State: {State}" + nl
                + line + nl;
        }
    }
}
