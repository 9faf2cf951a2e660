using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace AsteriskCallManagerPluginAPI
{
    /// <summary>
    /// Represents a caller in a conference call
    /// </summary>
    public class ConferenceCaller : Call, IConferenceCaller
    {
        /// <summary>
        /// The conference calls this caller is in.
        /// </summary>
        public ObservableCollection<IConferenceCall> ConferenceCalls { get; set; } = new ObservableCollection<IConferenceCall>();

        /// <summary>
        /// These four are plain auto-properties with no change notification, so a view bound to
        /// them does not update when they are set.
        /// </summary>
        public bool IsMyPhone { get; set; }

        public bool IsAdmin { get; set; }

        public bool IsMuted { get; set; }

        public bool IsTalking { get; set; }

        public async Task KickAsync()
        {
            // The kick is sent through the client this caller was created with.
            await Client.KickConferenceParticipant(this);
        }

        public override string ToString()
            => $"Caller Id Name: {CallerIdName}, Caller Id Number: {CallerIdNum}, Admin: {IsAdmin}, Muted: {IsMuted}";
    }
}
