/*
 * Extends IAsteriskCall with a room number, an observable Participants list changed through
 * AddParticipant and RemoveParticipant, and YouAreAdmin.
 */
using System.Collections.ObjectModel;

namespace AsteriskCallManagerPluginAPI
{
    /// <summary>
    /// A ConfBridge room the phone is in.
    /// </summary>
    public interface IConferenceCall : IAsteriskCall
    {
        ObservableCollection<IConferenceCaller> Participants { get; set; }
        string RoomNumber { get; set; }
        bool YouAreAdmin { get; set; }
        void AddParticipant(IConferenceCaller conferenceCaller);
        void RemoveParticipant(IConferenceCaller conferenceCaller);
    }
}
