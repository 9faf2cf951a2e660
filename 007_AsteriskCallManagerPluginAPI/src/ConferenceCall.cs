using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace AsteriskCallManagerPluginAPI
{
    /// <summary>
    /// Defines a conference call.
    /// </summary>
    public class ConferenceCall : AsteriskCall, IConferenceCall
    {
        /// <summary>
        /// List of participants in the conference call.
        /// </summary>
        public ObservableCollection<IConferenceCaller> Participants { get; set; } = new ObservableCollection<IConferenceCaller>();

        /// <summary>
        /// The conference call room number
        /// </summary>
        public string RoomNumber { get; set; }

        /// <summary>
        /// Flags when you are admin in the conference call.
        /// </summary>
        public bool YouAreAdmin { get; set; }

        /// <summary>
        /// Add a particpant
        /// </summary>
        /// <param name="conferenceCaller"></param>
        public void AddParticipant(IConferenceCaller conferenceCaller) 
            => Participants.Add(conferenceCaller);

        /// <summary>
        /// Removes a particpant
        /// </summary>
        /// <param name="conferenceCaller"></param>
        public void RemoveParticipant(IConferenceCaller conferenceCaller) 
            => Participants.Remove(conferenceCaller);

        /// <summary>
        /// Shows only the count of participants, e.g. "Room Number: 800, Admin: True, Participants:
        /// 3".
        /// </summary>
        public override string ToString()
            => $"Room Number: {RoomNumber}, Admin: {YouAreAdmin}, Participants: {Participants.Count}";
    }
}
