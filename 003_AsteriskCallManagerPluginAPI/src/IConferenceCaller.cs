/*
 * A participant is itself an ICall, so the caller-ID and transfer members apply to it; it also
 * lists its rooms and carries mute, talking and admin flags plus KickAsync.
 */
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace AsteriskCallManagerPluginAPI
{
    /// <summary>
    /// One participant of a conference room.
    /// </summary>
    public interface IConferenceCaller : ICall
    {
        ObservableCollection<IConferenceCall> ConferenceCalls { get; set; }
        bool IsMyPhone { get; set; }
        bool IsAdmin { get; set; }
        bool IsMuted { get; set; }
        bool IsTalking { get; set; }
        Task KickAsync();
    }
}
