/*
 * Adds the phone-level operations that plug-ins use to the socket contract of IAMISocket: placing,
 * answering, transferring, ignoring and hanging up calls, running ConfBridge rooms, and joining,
 * leaving and pausing queues. Calls are exposed as the observable ActiveCalls next to plain Calls
 * and ConferenceCalls lists, and OnCallAdded and OnCallRemoved report changes. Most asynchronous
 * members take a CancellationToken. The queue methods come both in "Me" forms, which take no
 * interface, and in forms that take an explicit interface.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using AsteriskCallManagerPluginAPI.Events;

namespace AsteriskCallManagerPluginAPI
{
    /// <summary>
    /// The Asterisk client the program and the plug-ins work through: calls, conferences,
    /// queues and voicemail of the connected phone.
    /// </summary>
    public interface IAMIClient : IAMISocket
    {
        /// <summary>
        /// As an ObservableCollection, it can serve as the source of a MappedObservableCollection.
        /// </summary>
        ObservableCollection<IAsteriskCall> ActiveCalls { get; }
        /// <summary>
        /// Unlike the other collections it is settable, and as a FullyObservableCollection it also
        /// forwards item PropertyChanged events by index.
        /// </summary>
        FullyObservableCollection<QueueMember> QueueMembers { get; set; }
        /// <summary>
        /// Plain Lists raise no change notifications.
        /// </summary>
        List<ICall> Calls { get; }
        List<IConferenceCall> ConferenceCalls { get; }
        bool IsMyPhoneInUse { get; }

        event CallAddedEventHandler OnCallAdded;
        event CallRemovedEventHandler OnCallRemoved;

        void Disconnect();
        Task<bool> QueueLoginLogout(string featureCode, CancellationToken ct);
        Task<Result> AddMeToQueue(string queueName, int penalty, CancellationToken ct);
        Task<Result> AddToQueue(string @interface, string queueName, int penalty, CancellationToken ct);
        Task<Result> RemoveMeFromQueue(string queueName, CancellationToken ct);
        Task<Result> RemoveFromQueue(string @interface, string queueName, CancellationToken ct);
        /// <summary>
        /// The reason comes after the token, so it has no default and must always be passed.
        /// </summary>
        Task<Result> PauseMeInQueue(string queueName, CancellationToken ct, string reason);
        Task<Result> UnPauseMeInQueue(string queueName, CancellationToken ct);
        Task<Result> PauseQueueMember(string @interface, string queueName, CancellationToken ct, string reason);
        Task<Result> UnPauseQueueMember(string @interface, string queueName, CancellationToken ct);
        Task<Result> PauseAllMyQueues(CancellationToken ct, string reason);
        Task<Result> UnPauseAllMyQueues(CancellationToken ct);
        Task<Result<List<QueueMember>>> GetMyMemberQueuesAsync();
        Task<Result<List<QueueMember>>> GetMyMemberQueuesAsync(CancellationToken ct);
        Task<Result<List<QueueMember>>> GetMemberQueuesAsync(string extension, CancellationToken ct);
        /// <summary>
        /// Unless given, autoAnswer is true and context and outboundCallerId are null.
        /// </summary>
        Task<bool> CallWithPrimaryPhoneAsync(string numberToCall, bool autoAnswer = true, CancellationToken ct = default, string context = null, string outboundCallerId = null);
        Task CreateDynamicConference(ICall sourceCall, ICall targetCall);
        Task CallVoiceMailAsync();
        void RemoveCall(IAsteriskCall asteriskCall);
        bool IsMyChannel(AMIMessage m);
        bool IsMyChannel(string channel);
        Task GetMailBoxCountsAsync();
        Task MuteAllConferenceUser(string confRoom);
        Task UnmuteAllConferenceUser(string confRoom);
        Task MuteConferenceUser(string channel, string confRoom);
        Task UnmuteConferenceUser(string channel, string confRoom);
        Task KickAsync(IConferenceCaller conferenceCaller);
        Task AttendedTransferAsync(ICall call, string extension, string context = "from-internal");
        Task BlindTransferAsync(ICall call, string extension, string context = "acm-do-not-autoanswer");
        Task HangupAsync(IAsteriskCall call);
        Task IgnoreCallAsync(IAsteriskCall call);
        Task AnswerCallAsync(ICall call);
        /// <summary>
        /// Returns void, so unlike the other conference members it cannot be awaited.
        /// </summary>
        void AddParticipantToConference(ICall targetCall, string roomNumber, bool asAdmin);
    }
}
