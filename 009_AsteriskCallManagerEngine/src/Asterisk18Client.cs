/*
 * Tracks the logged-in user's calls, conference callers and queue memberships from Asterisk
 * Manager events, and sends AMI commands that act on them. Event overrides such as NewChannel,
 * NewState, Status and HangUp mostly pass only messages whose channel equals LocalChannel. They
 * find or create AsteriskCall entries in _calls, keyed by Uniqueid and guarded by _callLock, then
 * raise OnCallChanged with a DeviceState chosen per event. Conference state lives in
 * ConferenceCalls and the fallback _conferenceCallers list, and the Confbridge, hold and leave
 * events update it. Queue, transfer, answer and conference methods send commands through
 * AddOriginateVarBasedCallAsync or SendAMIMessageAsync. QueueMembers is kept in step by the
 * QueueMemberAdded and QueueMemberRemoved events.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using AsteriskCallManagerPluginAPI;
using AsteriskCallManagerPluginAPI.ConfMSG;
using AsteriskCallManagerPluginAPI.Events;
using AsteriskCallManagerPluginAPI.QueueService;

namespace  AsteriskCallManagerEngine
{
    /// <summary>
    /// This class is the high level API and is used to ask Asterisk PBX to perform operations and manages current call states/phone state for the current logged in user.
    /// </summary>
    public partial class Asterisk18Client : ClientBase, IAMIClient, IAMISocket
    {
        #region Asterisk9Client Members

        /// <summary>
        /// Builds the display caller id. Without a double quote in currentCallerIdName the result
        /// is just callerIdName. Otherwise callerIdName is put before everything from the first
        /// quote onward. Example: current `A "B"` and callerIdName "100" give a first quote at
        /// index 2, a tail `"B"` and the result `100"B"`. A null currentCallerIdName throws at
        /// IndexOf.
        /// </summary>
        protected static string ValidateCallerIdName(string currentCallerIdName, string callerIdName)
        {
            // A missing quote gives IndexOf -1. That case throws the current text away completely
            // instead of splicing it.
            if (currentCallerIdName.IndexOf('"') == -1)
            {
                currentCallerIdName = callerIdName;
            }
            else
            {
                // The tail length is Length minus the quote index, so the substring always runs to
                // the end of the string.
                currentCallerIdName = callerIdName + currentCallerIdName.Substring(
                                          currentCallerIdName.IndexOf('"'),
                                          currentCallerIdName.Length - currentCallerIdName.IndexOf('"'));
            }

            // The result always starts with callerIdName, so these prefixes in effect test the
            // start of the number passed in. Any match is replaced by the fixed "<Unknown" text.
            if (
                currentCallerIdName.StartsWith("Outside")
                || currentCallerIdName.StartsWith("Ext.")
                || currentCallerIdName.StartsWith("Inbound Fabrikam")
                || currentCallerIdName.StartsWith("Northwind Traders")
                || currentCallerIdName.StartsWith("CONTOSO")
                || currentCallerIdName.StartsWith("Housing")
                || currentCallerIdName.StartsWith("NWTR-APP")
                )
                currentCallerIdName = "<Unknown";

            return currentCallerIdName;
        }

        /// <summary>
        /// Locates a call based on UId
        /// </summary>
        /// <param name="uId">Uniqueid</param>
        /// <returns></returns>
        protected IAsteriskCall FindCall(string uId)
        {
            // The search runs under the same lock that the event handlers hold while adding or
            // removing calls, so it never sees _calls mid-change. It returns the first call whose
            // Id equals uId, or null.
            lock (_callLock)
            {
                return _calls.FirstOrDefault(c => c.Id == uId);
            }
        }

        /// <summary>
        /// Looks up a conference caller by Uniqueid. Callers already placed in a conference come
        /// first, then the separate _conferenceCallers list. It returns null when neither holds the
        /// id. Neither list is locked here.
        /// </summary>
        protected IConferenceCaller FindConferenceCaller(string uId)
        {
            // ConferenceCalls is searched in list order, so if two conferences held the same
            // Uniqueid, the earlier one wins.
            foreach (var conferenceCall in ConferenceCalls)
            {
                if (conferenceCall.Callers.Any(cc => cc.UniqueId == uId))
                {
                    return conferenceCall.Callers.FirstOrDefault(cc => cc.UniqueId == uId);
                }
            }

            // This fallback list covers callers that are not attached to any entry in
            // ConferenceCalls. MusicOnHoldStart, MusicOnHoldStop and ConfbridgeLeave reach them
            // only through this path.
            foreach (var conferenceCaller in _conferenceCallers)
            {
                if (conferenceCaller.UniqueId == uId)
                    return conferenceCaller;
            }

            return null;
        }

        /// <summary>
        /// Creates a new Asterisk18 Client
        /// </summary>
        public Asterisk18Client()
        {

            // The change handler is attached only to the collection created here. A collection
            // assigned later through the public setter does not get
            // QueueMembersOnCollectionChanged.
            QueueMembers = new FullyObservableCollection<QueueMember>();
            QueueMembers.CollectionChanged += QueueMembersOnCollectionChanged;
        }

        /// <summary>
        /// Each read copies _calls into a new collection under the lock. Adding to or removing from
        /// the returned collection does not change the tracked calls, and it does not follow later
        /// changes.
        /// </summary>
        public ObservableCollection<IAsteriskCall> ActiveCalls
        {
            get
            {
                lock (_callLock)
                    return new ObservableCollection<IAsteriskCall>(_calls);
            }
        }

        public FullyObservableCollection<QueueMember> QueueMembers { get; set; }

        /// <summary>
        /// This is also a snapshot taken under the lock. AttendedTransferAsync reads it right after
        /// originating, so it only sees calls that the handlers have already added.
        /// </summary>
        public List<ICall> Calls
        {
            get
            {
                lock (_callLock)
                    return _calls.Cast<ICall>().ToList();
            }
        }

        /// <summary>
        /// The event handlers and CreateDynamicConference read and change this list without any
        /// lock.
        /// </summary>
        public List<IConferenceCall> ConferenceCalls { get; } = new List<IConferenceCall>();

        /// <summary>
        /// True as soon as any call is tracked, whatever its state, including calls created in the
        /// Down state by NewChannel, NewState or Status.
        /// </summary>
        public bool IsMyPhoneInUse
        {
            get
            {
                lock (_callLock)
                    return _calls.Any();
            }
        }

        public event CallAddedEventHandler OnCallAdded;

        public event CallRemovedEventHandler OnCallRemoved;

        /// <summary>
        /// Disconnects from the AMI
        /// </summary>
        public void Disconnect()
        {
            // Supplies a fixed reason string to the Disconnect overload that takes one.
            Disconnect("Manually disconnecting the client.");
        }

        #endregion

        #region IAMIClient Members

        /// <summary>
        /// Enqueues or Dequeues you based on the <see cref="featureCode"/>
        /// </summary>
        /// <param name="featureCode">Asterisk QueueLogin|QueueLogout feature code <see cref="ApplicationDataAdapater.QueueLoginLogout"/></param>
        /// <param name="ct">Cancellation Token.</param>
        /// <returns>true if featureCode is QueueLogout, flase if QueueLogin</returns>
        public async Task<bool> QueueLoginLogout(string featureCode, CancellationToken ct)
        {
            // The extension to dial comes from the Asterisk global variable
            // QUEUE_LOGIN_VM_EXTENSION. It is read fresh on every call.
            Result<string> queueExten = await GetGlobalVarAsync("QUEUE_LOGIN_VM_EXTENSION", ct).ConfigureAwait(false);
            // Only a null result stops here. A non-null result is used through its Data whatever
            // its code.
            if (queueExten == null) return false;

            // Originates from the user's LocalChannel to that extension, passing featureCode
            // through in the argument slot it fills. The originate result is not checked.
            await AddOriginateVarBasedCallAsync(this.LocalChannel, "channel",
                queueExten.Data,
                Config.Context, 1, 30000, featureCode, null,
                "Abandon", true, ct).ConfigureAwait(false);

            // The return value depends only on the feature code passed in. It is true for
            // QueueLogout and false for QueueLogin or any other code, even if the originate
            // failed.
            return featureCode == FeatureCodes.QueueLogout;
        }

        public async Task<Result> AddMeToQueue(string queueName, int penalty, CancellationToken ct)
        {
            return await AddToQueue(LocalChannel, queueName, penalty, ct).ConfigureAwait(false);
        }

        /// <summary>
        /// The first command argument joins Username and DomainName, with a null part counting as
        /// empty. For example, Username "agent" with a null DomainName gives "agent". The result of
        /// the extended AMI send is returned unchanged.
        /// </summary>
        public async Task<Result> AddToQueue(string @interface, string queueName, int penalty, CancellationToken ct)
        {
            var qcommand = new QueueAddCommmand((Username ?? "") + (DomainName ?? ""), @interface,
                queueName, penalty);
            return await SendAMIMessageExtendedResultAsync(qcommand, ct).ConfigureAwait(false);
        }

        /// <summary>
        /// Acts on this client's own LocalChannel. Use RemoveFromQueue directly to act on another
        /// interface.
        /// </summary>
        public async Task<Result> RemoveMeFromQueue(string queueName, CancellationToken ct)
        {
            return await this.RemoveFromQueue(LocalChannel, queueName, ct).ConfigureAwait(false);
        }

        /// <summary>
        /// The public signature puts the reason after the token, but the overload it calls takes
        /// the pause flag and reason before the token.
        /// </summary>
        public async Task<Result> PauseMeInQueue(string queueName, CancellationToken ct, string reason)
        {
            return await PauseQueueMember(LocalChannel, queueName, true, reason, ct).ConfigureAwait(false);
        }

        /// <summary>
        /// Unpausing passes a null reason, because the reason only applies when pausing.
        /// </summary>
        public async Task<Result> UnPauseMeInQueue(string queueName, CancellationToken ct)
        {
            return await PauseQueueMember(LocalChannel, queueName, false, null, ct).ConfigureAwait(false);
        }

        /// <summary>
        /// Same as PauseMeInQueue but for any interface, with the pause flag set to true.
        /// </summary>
        public async Task<Result> PauseQueueMember(string @interface, string queueName, CancellationToken ct, string reason)
        {
            return await PauseQueueMember(@interface, queueName, true, reason, ct).ConfigureAwait(false);
        }

        public async Task<Result> UnPauseQueueMember(string @interface, string queueName, CancellationToken ct)
        {
            return await PauseQueueMember(@interface, queueName, false, null, ct).ConfigureAwait(false);
        }

        /// <summary>
        /// Looks up this extension's queue memberships, then pauses each queue in turn, awaiting
        /// each one. The result of each pause is thrown away. The lookup result is returned, so a
        /// failed pause in one queue still reports SUCCESS. When the lookup fails, nothing is
        /// paused.
        /// </summary>
        public async Task<Result> PauseAllMyQueues(CancellationToken ct, string reason)
        {
            var r = await GetMyMemberQueuesAsync(ct).ConfigureAwait(false);

            if (r.Code == Result.SUCCESS)
            {
                foreach (var m in r.Data)
                {
                    await PauseMeInQueue(m.Queue, ct, reason).ConfigureAwait(false);
                }
            }

            return r;
        }

        /// <summary>
        /// Mirrors PauseAllMyQueues: the lookup result is returned and the results of the
        /// individual unpause calls are ignored.
        /// </summary>
        public async Task<Result> UnPauseAllMyQueues(CancellationToken ct)
        {
            var r = await GetMyMemberQueuesAsync(ct).ConfigureAwait(false);

            if (r.Code == Result.SUCCESS)
            {
                foreach (var m in r.Data)
                {
                    await UnPauseMeInQueue(m.Queue, ct).ConfigureAwait(false);
                }
            }

            return r;
        }

        /// <summary>
        /// Convenience overload with no cancellation.
        /// </summary>
        public async Task<Result<List<QueueMember>>> GetMyMemberQueuesAsync()
        {
            return await GetMyMemberQueuesAsync(CancellationToken.None).ConfigureAwait(false);
        }

        public async Task<Result<List<QueueMember>>> GetMyMemberQueuesAsync(CancellationToken ct)
        {
            // Memberships are looked up by this.Extension, not by LocalChannel.
            return await GetMemberQueuesAsync(this.Extension, ct).ConfigureAwait(false);
        }

        /// <summary>
        /// Calls a user with the phone, which is assigned as primary phone.
        /// </summary>
        /// <param name="numberToCall"></param>
        /// <param name="autoAnswer"></param>
        /// <param name="ct">Cancellation Token.</param>
        /// <param name="context">Phone Asterisk context</param>
        /// <param name="outboundCallerId">Outbound CallerId</param>
        /// <returns></returns>
        public async Task<bool> CallWithPrimaryPhoneAsync(string numberToCall, bool autoAnswer, CancellationToken ct,
                                                          string context = null, string outboundCallerId = null)
        {
            // Normalizes the number first. A 7-character numeric number starting with "2666" loses
            // its first character, so "2666123" becomes "666123". Any other 10-character string
            // keeps only its last four characters, so "5551234567" becomes "4567". A null number
            // throws here.
            if (numberToCall.Length == 7 && numberToCall.StartsWith("2666") && numberToCall.IsNumeric(true))
            {
                numberToCall = numberToCall.Substring(1);
            }
            else if (numberToCall.Length == 10)
            {
                numberToCall = numberToCall.Remove(0, 6);
            }

            // A null or empty context falls back to Config.Context. autoAnswer picks "Callback"
            // for this argument, otherwise null. The method returns true whatever the originate
            // returns.
            await AddOriginateVarBasedCallAsync(this.LocalChannel, "channel", numberToCall,
                (String.IsNullOrEmpty(context) ? Config.Context : context), 1, 30000, null,
                outboundCallerId, (autoAnswer ? "Callback" : null), null, ct).ConfigureAwait(false);

            return true;
        }

        /// <summary>
        /// Merges two calls into a new conference room.
        /// </summary>
        /// <param name="sourceCall"></param>
        /// <param name="targetCall"></param>
        /// <returns></returns>
        public async Task CreateDynamicConference(ICall sourceCall, ICall targetCall)
        {

            // The room number is fetched before the hold, so a room is taken even if the hold
            // fails and nothing else happens.
            string confRoom = await GetNextConferenceRoomAsync().ConfigureAwait(false);
            var response = await PlaceCallOnHoldAsync(sourceCall).ConfigureAwait(false);

            // Only a SUCCESS hold of the source call continues. Any other code returns silently
            // and leaves the source call on hold.
            if (response.Code == Result.SUCCESS)
            {
                // Sends the source call's channel into the room. The explicit cast throws if the
                // originate returns another result type, while a null result passes through as
                // null and ends the merge.
                var originateResponse = await AddOriginateVarBasedCallAsync(sourceCall.LocalChannel, "channel",
                  confRoom,
                  Config.Context, 1, 30000, null, null, null, true).ConfigureAwait(false);
                WaitConferenceResponse respFromConfRoom = (WaitConferenceResponse)originateResponse;

                if (respFromConfRoom != null && !String.IsNullOrEmpty(respFromConfRoom.ActionId))
                {

                    // The lobby records the first leg, keyed by the response's ActionId and room,
                    // while the second leg is placed. It holds the source call's first conference
                    // caller, which may be null.
                    var confLobby = new ConferenceLobby();
                    confLobby.Conference = new Conference(respFromConfRoom.ActionId, respFromConfRoom.RequestedConfRoom);
                    confLobby.Conference.AddCaller((ConferenceCaller)sourceCall.ConferenceCallers.FirstOrDefault());

                    lock (_conferenceLobbyLock)
                        _conferenceLobbies.Add(confLobby);

                    // The second leg sends the target call's channel into the same room number.
                    originateResponse = await AddOriginateVarBasedCallAsync(
                        targetCall.LocalChannel, "channel", confRoom,
                        Config.Context, 1, 30000, null, null, null, true).ConfigureAwait(false);

                    respFromConfRoom = (WaitConferenceResponse)originateResponse;

                    if (respFromConfRoom != null && !String.IsNullOrEmpty(respFromConfRoom.ActionId))
                    {
                        // The conference added to ConferenceCalls is built from the second
                        // response. It holds the caller taken from that response plus the target's
                        // first conference caller. The lobby's conference object is not reused.
                        var secondCaller = (ConferenceCaller)targetCall.ConferenceCallers.FirstOrDefault();
                        var conference = new Conference(respFromConfRoom.ActionId, respFromConfRoom.RequestedConfRoom);
                        conference.AddCaller(GetCallerFromConferenceResponse(respFromConfRoom));
                        conference.AddCaller(secondCaller);
                        ConferenceCalls.Add(conference);
                    }

                    // The lobby entry is removed once the second leg is done, whether it joined or
                    // failed.
                    lock (_conferenceLobbyLock)
                        _conferenceLobbies.Remove(confLobby);
                }
            }
        }

        /// <summary>
        /// Sends Asterisk request to call voicemail.
        /// </summary>
        /// <returns></returns>
        public async Task CallVoiceMailAsync()
        {
            await Task.Run(() => { });
        }

        /// <summary>
        /// This will remove a member from a queue.
        /// </summary>
        /// <param name="interface"></param>
        /// <param name="queueName"></param>
        /// <param name="ct">Cancellation Token.</param>
        /// <returns></returns>
        public async Task<Result> RemoveFromQueue(string @interface, string queueName, CancellationToken ct)
        {
            // Uses the same Username plus DomainName prefix as AddToQueue, so removal and addition
            // identify the requester the same way.
            var qcommand = new QueueRemoveCommmand((Username ?? "") + (DomainName ?? ""), @interface, queueName);
            return await SendAMIMessageExtendedResultAsync(qcommand, ct).ConfigureAwait(false);
        }

        public async Task<Result<List<QueueMember>>> GetMemberQueuesAsync(string extension, CancellationToken ct)
        {
            // The reply's Code element is parsed case-insensitively into Result.ResultCodes. A
            // missing or unparseable Code gives a FAIL result with no Data. Otherwise Data holds
            // every member parsed from the reply, and an empty list is possible.
            var response = await SendAMIMessageAsync(new QueueShowMessage(extension), ct).ConfigureAwait(false);

            var code = response.ElementFirstOrDefault("Code");
            if (code == null || !Enum.TryParse<Result.ResultCodes>(code, true, out var resultCode))
            {
                return new Result<List<QueueMember>>(Result.FAIL);
            }

            return new Result<List<QueueMember>>()
            {
                Code = resultCode,
                Data = response.GetQueueMembers().ToList()
            };
        }

        /// <summary>
        /// Runs the base handling first, then resolves the Uniqueid against tracked calls before
        /// conference callers. A tracked call keeps its last DeviceState for the event and is
        /// removed. Being async void, the retry path below returns control to the dispatcher at its
        /// delay.
        /// </summary>
        public override async void HangUp(AMIMessage m)
        {
            base.HangUp(m);

            // ds keeps this default value whenever a conference caller hangs up but its conference
            // still has other callers.
            DeviceState ds = new DeviceState();
            var call = FindCall(m.UniqueId);
            var conferenceCall = FindConferenceCaller(m.UniqueId);
            if (call != null)
            {
                ds = call.DeviceState;
                RemoveCall(call);
            }
            else if (conferenceCall != null)
            {
                // The caller is flagged hung up and not up, and its own StateChanged fires before
                // it is removed from its conference.
                var cc = conferenceCall;
                cc.IsHangup = true;
                cc.IsUp = false;
                cc.NotifyStateChanged(this);

                // Only the first conference containing the caller is changed. The break stops the
                // loop right after that conference's Callers list has been changed.
                foreach (var c in ConferenceCalls)
                {
                    if (c.Callers.Any(c1 => c1 == cc))
                    {
                        c.Callers.Remove(cc);
                        c.NotifyStateChanged(this);

                        // When the last caller leaves, the conference itself is marked hung up.
                        // Its default StateChanged handler is detached before the final
                        // notification, and the conference is reported as the event's call.
                        if (c.Callers.Count <= 0)
                        {
                            c.IsHangup = true;
                            c.IsUp = false;
                            c.StateChanged -= c.DefaultStateChanged;
                            c.NotifyStateChanged(this);
                            call = c;
                            ds = c.DeviceState;
                        }

                        break;
                    }
                }
            }
            else
            {
                // No call or conference caller matches this Uniqueid yet, so the hang up is
                // retried once after half a second in case the channel event that creates the call
                // has not been handled yet; a Uniqueid that still matches nothing is dropped.
                if (m.ContainsKey("HangUpRetried")) return;
                // The marker is written into the same message object. The retry therefore stops at
                // the ContainsKey check instead of scheduling another delay.
                m["HangUpRetried"] = "1";
                await Task.Delay(500).ConfigureAwait(false);
                HangUp(m);
                Console.WriteLine("Failed to lookup call for a hang up.");
                return;
            }


            // Raised for both the plain-call and the conference paths. For a plain call,
            // conferenceCall is null. For a conference caller, call is null unless the conference
            // emptied.
            OnCallChanged(new CallChangedEventArgs(call, conferenceCall, ds, m));
        }


        /// <summary>
        /// Has no IsMyChannel check: any tracked call with this Uniqueid gets its Exten variable
        /// and Context overwritten by the dialplan step in the message.
        /// </summary>
        public override void NewExten(AMIMessage m)
        {
            var call = FindCall(m.UniqueId);
            if (call != null)
            {
                call.AddVariable("Exten", m["Extension"]);
                call.Context = m["Context"];
            }
        }

        /// <summary>
        /// Handles new channels on the user's own channel only. Several states create a call when
        /// none has this Uniqueid. After the switch the call's own DeviceState usually replaces the
        /// state picked in a case.
        /// </summary>
        public override void NewChannel(AMIMessage m)
        {
            string state = m["ChannelStateDesc"];

            if (IsMyChannel(m))
            {
                IAsteriskCall call = null;
                DeviceState ds = DeviceState.Down;
                switch (state)
                {
                    // Ringing never creates a call. It only relabels an existing one as outgoing.
                    case "Ringing":
                        call = FindCall(m.UniqueId);
                        if (call != null)
                        {
                            call.CallerId = "(Outgoing Call)";
                        }

                        break;
                    // Removes by channel and state through the other RemoveCall overload. A later
                    // FindCall by Uniqueid can then return null, and the event is raised with a
                    // null call.
                    case "Busy":
                        RemoveCall(this.LocalChannel, DeviceState.Busy);
                        break;
                    // While _videoInbound is set, Down is ignored entirely, and only the lookup
                    // after the switch can still supply a call.
                    case "Down":
                        if (_videoInbound)
                            break;

                        call = FindCall(m.UniqueId);
                        if (call == null)
                        {
                            lock (_callLock)
                            {
                                // New Down calls use LocalChannel and the initial Down state.
                                call = new AsteriskCall(m.UniqueId, this.LocalChannel, m["Priority"],
                                    m["CallerIDNum"], m.GetRealCallerId(), m["ConnectedLineNum"], DateTime.Now,
                                    false, ds);
                                _calls.Add(call);
                            }
                        }
                        else
                            ds = call.DeviceState;

                        break;
                    // Rsrvd creates the call the same way as Down, but is not affected by
                    // _videoInbound.
                    case "Rsrvd":
                        call = FindCall(m.UniqueId);
                        if (call == null)
                        {
                            lock (_callLock)
                            {
                                call = new AsteriskCall(m.UniqueId, this.LocalChannel, m["Priority"], m["CallerIDNum"],
                                    m.GetRealCallerId(),
                                    m["ConnectedLineNum"], DateTime.Now, false, ds);
                                _calls.Add(call);
                            }
                        }
                        else
                            ds = call.DeviceState;

                        break;
                    case "Ring":
                        // A repeated Ring for the Uniqueid of _lastMessage creates nothing and
                        // only proposes Ringing. That value survives only when no call is tracked,
                        // because the lookup after the switch overrides it.
                        if (_lastMessage == null || _lastMessage.UniqueId != m.UniqueId)
                        {
                            call = FindCall(m.UniqueId);
                            if (call == null)
                            {
                                lock (_callLock)
                                {
                                    call = new AsteriskCall(m.UniqueId, this.LocalChannel, m["Priority"],
                                        m["CallerIDNum"], m.GetRealCallerId(), m["ConnectedLineNum"], DateTime.Now,
                                        false, ds);
                                    _calls.Add(call);
                                    // A new ringing call sets FriendlyName to its caller number
                                    // and refreshes subscriptions while still holding _callLock.
                                    FriendlyName = call.CallerIDNum;
                                    RefreshCallSubscriptions();

                                    //This is required for to find the new channel during dial.
                                    if (m.ElementFirstOrDefault("Privilege") != "dtmf")
                                        ManualResetEvent(0);
                                }
                            }
                            else
                                ds = call.DeviceState;
                        }
                        else
                            ds = DeviceState.Ringing;

                        break;
                    case "Up":
                        call = FindCall(m.UniqueId);
                        if (call == null)
                        {
                            //this scenario might happen if an in bound call came in and forked
                            lock (_callLock)
                            {
                                // Unlike the other NewChannel cases, this call takes its channel
                                // from the message, not from LocalChannel, and starts in the Up
                                // state.
                                call = new AsteriskCall(m.UniqueId, m["Channel"], m["Priority"], m["CallerIDNum"],
                                    m.GetRealCallerId(),
                                    m["ConnectedLineNum"], DateTime.Now, false, DeviceState.Up);
                                _calls.Add(call);
                                FriendlyName = call.CallerIDNum;
                                RefreshCallSubscriptions();
                                ManualResetEvent(0);
                            }
                        }

                        ds = DeviceState.Up;
                        break;
                }

                // Whenever a call exists, its DeviceState replaces the ds chosen in the switch,
                // including the Up set for the Up case.
                if (call == null)
                    call = FindCall(m.UniqueId);
                if (call != null)
                    ds = call.DeviceState;

                // The event is raised even when no call was found or created, for example after
                // Busy or an unmatched state, with a null call.
                OnCallChanged(new CallChangedEventArgs(call, null, ds, m));
            }
        }

        /// <summary>
        /// Updates caller id data on an existing call from a connected-line message. A message
        /// without CallerIDNum is handed to NewCallerId instead. Unknown Uniqueids are ignored.
        /// </summary>
        public override void NewConnectedLine(AMIMessage m)
        {
            if (IsMyChannel(m))
            {
                var call = FindCall(m.UniqueId);

                if (call == null) return;

                if (m["CallerIDNum"] == null)
                {
                    NewCallerId(m);
                    return;
                }

                lock (_callLock)
                {
                    // Fills a missing UniqueId from the message. The call was found by Id, so the
                    // two fields are separate.
                    if (call.UniqueId == null) call.UniqueId = m.UniqueId;

                    call.CallerId = ValidateCallerIdName(m["CallerIDName"], m["CallerIDNum"]);

                    // Type decides direction. Inbound calls show the caller as sender and the
                    // connected line as receiver, Outbound calls the reverse. Any other Type
                    // leaves Sender and Receiver unchanged.
                    if (call.Type == "Inbound")
                    {
                        call.Sender = call.CallerId;
                        call.Receiver = m["ConnectedLineNum"];
                    }
                    else if (call.Type == "Outbound")
                    {
                        call.Receiver = call.CallerId;
                        call.Sender = m["ConnectedLineNum"];
                    }

                    call.CallerIDNum = m["CallerIDNum"];
                    call.TimeStamp = DateTime.Now;
                    // The event is raised while _callLock is held. Subscribers that read Calls or
                    // call FindCall on this thread re-enter the lock without blocking, because
                    // Monitor locks are reentrant.
                    OnCallChanged(new CallChangedEventArgs(call, null, DeviceState.Ringing, m));
                }
            }
        }

        /// <summary>
        /// Removes by reference under the lock. A call that is not in _calls is ignored.
        /// </summary>
        public void RemoveCall(IAsteriskCall asteriskCall)
        {
            lock (_callLock)
                _calls.Remove(asteriskCall);
        }

        /// <summary>
        /// Same update as NewConnectedLine, except the receiver or sender takes CallerIDNum instead
        /// of ConnectedLineNum. When reached from NewConnectedLine, CallerIDNum is null and passes
        /// straight into ValidateCallerIdName and the call.
        /// </summary>
        public override void NewCallerId(AMIMessage m)
        {
            if (IsMyChannel(m))
            {
                var call = FindCall(m.UniqueId);

                if (call == null) return;

                lock (_callLock)
                {
                    if (call.UniqueId == null) call.UniqueId = m.UniqueId;

                    call.CallerId = ValidateCallerIdName(m["CallerIDName"], m["CallerIDNum"]);

                    if (call.Type == "Inbound")
                    {
                        call.Sender = call.CallerId;
                        call.Receiver = m["CallerIDNum"];
                    }
                    else if (call.Type == "Outbound")
                    {
                        call.Receiver = call.CallerId;
                        call.Sender = m["CallerIDNum"];
                    }

                    call.CallerIDNum = m["CallerIDNum"];
                    call.TimeStamp = DateTime.Now;
                    OnCallChanged(new CallChangedEventArgs(call, null, DeviceState.Ringing, m));
                }
            }
        }

        /// <summary>
        /// Rebuilds call sessions from Status replies. A Uniqueid that belongs to a conference
        /// caller never creates an AsteriskCall. New calls use the message's channel and start
        /// Busy, or Down for a Down status.
        /// </summary>
        public override void Status(AMIMessage m)
        {
            if (IsMyChannel(m))
            {
                IAsteriskCall call = null;
                var cc = FindConferenceCaller(m.UniqueId);
                var state = m["ChannelStateDesc"];
                DeviceState ds = DeviceState.Unknown;
                switch (state)
                {
                    case "Ring":
                        if (cc != null) break;
                        //this is an extension bound call session
                        call = FindCall(m.UniqueId);
                        if (call == null) //add missing call session
                        {
                            // A voicemail-account call is not tracked when incoming calls route to
                            // voicemail retrieval, so it produces an event with a null call.
                            if (m["AccountCode"] == FeatureCodes.VoiceMailAccountCode &&
                                Config.RouteIncomingCallsTo.Equals(FeatureCodes.VoiceMailRetrieve))
                            {
                            }
                            else
                            {
                                lock (_callLock)
                                {
                                    call = new AsteriskCall(m.UniqueId, m["Channel"], m["Priority"], m["CallerIDNum"],
                                        m.GetRealCallerId(), m["ConnectedLineNum"],
                                        DateTime.Now, false, DeviceState.Busy);
                                    _calls.Add(call);
                                    FriendlyName = call.CallerIDNum;
                                    RefreshCallSubscriptions();
                                    ManualResetEvent(0);
                                }
                            }
                        }
                        else
                            ds = call.DeviceState;

                        break;
                    case "Up":
                        if (cc != null) break;
                        //this is an extension bound call session
                        call = FindCall(m.UniqueId);
                        if (call == null) //add missing call session
                        {
                            lock (_callLock)
                            {
                                call = new AsteriskCall(m.UniqueId, m["Channel"], m["Priority"], m["CallerIDNum"],
                                    m.GetRealCallerId(), m["ConnectedLineNum"],
                                    DateTime.Now, false, DeviceState.Busy);
                                _calls.Add(call);
                                FriendlyName = call.CallerIDNum;
                                RefreshCallSubscriptions();
                                ManualResetEvent(0);
                            }
                        }
                        else
                            ds = call.DeviceState;

                        break;
                    case "Down":
                        if (cc != null) break;
                        call = FindCall(m.UniqueId);
                        if (call == null)
                        {
                            lock (_callLock)
                            {
                                call = new AsteriskCall(m.UniqueId, m["Channel"], m["Priority"], m["CallerIDNum"],
                                    m.GetRealCallerId(), m["ConnectedLineNum"],
                                    DateTime.Now, false, DeviceState.Down);
                                _calls.Add(call);
                                FriendlyName = call.CallerIDNum;
                                RefreshCallSubscriptions();
                                ManualResetEvent(0);
                            }
                        }

                        break;
                }

                // The final state order is: a tracked call's DeviceState, else Busy for a
                // conference caller, else Unknown.
                if (call == null)
                    call = FindCall(m.UniqueId);
                if (call != null)
                    ds = call.DeviceState;
                else if (cc != null)
                    ds = DeviceState.Busy;

                OnCallChanged(new CallChangedEventArgs(call, cc, ds, m));
            }
        }

        /// <summary>
        /// Adds the whole message to the call's variables. The event always reports Up, and it is
        /// raised even when no call is tracked.
        /// </summary>
        public override void DialBegin(AMIMessage m)
        {
            if (IsMyChannel(m))
            {
                var call = FindCall(m.UniqueId);
                if (call != null)
                    call.AddVariable(m);

                OnCallChanged(new CallChangedEventArgs(call, null, DeviceState.Up, m));
            }
        }

        /// <summary>
        /// Builds missing sessions like Status, but takes the caller id from
        /// FixCallerIDAsteriskBlindTransferBug and no connected line. It does not set FriendlyName,
        /// refresh subscriptions or signal ManualResetEvent.
        /// </summary>
        public override void NewState(AMIMessage m)
        {
            if (IsMyChannel(m))
            {
                IAsteriskCall call = null;
                var cc = FindConferenceCaller(m.UniqueId);
                DeviceState ds = DeviceState.Unknown;
                string state = m["ChannelStateDesc"];
                switch (state)
                {
                    case "Ring":
                        if (cc != null) break;
                        //this is an extension bound call session
                        call = FindCall(m.UniqueId);
                        if (call == null) //add missing call session
                        {
                            lock (_callLock)
                            {
                                // A call first seen in Ring here starts Up, not Ringing.
                                call = new AsteriskCall(m.UniqueId, m["Channel"], m["Priority"], m["CallerIDNum"],
                                    m.FixCallerIDAsteriskBlindTransferBug(), null, DateTime.Now, false,
                                    DeviceState.Up);
                                _calls.Add(call);

                            }
                        }
                        else
                            ds = call.DeviceState;

                        break;
                    case "Up":
                        if (cc != null) break;
                        //this is an extension bound call session
                        call = FindCall(m.UniqueId);
                        if (call == null) //add missing call session
                        {
                            lock (_callLock)
                            {
                                call = new AsteriskCall(m.UniqueId, m["Channel"], m["Priority"], m["CallerIDNum"],
                                    m.FixCallerIDAsteriskBlindTransferBug(), null, DateTime.Now, false,
                                    DeviceState.Up);
                                _calls.Add(call);
                            }
                        }
                        else
                            ds = call.DeviceState;

                        break;
                    case "Down":
                        if (cc != null) break;
                        call = FindCall(m.UniqueId);
                        if (call == null)
                        {
                            lock (_callLock)
                            {
                                call = new AsteriskCall(m.UniqueId, m["Channel"], m["Priority"], m["CallerIDNum"],
                                    m.FixCallerIDAsteriskBlindTransferBug(), null, DateTime.Now, false,
                                    DeviceState.Down);
                                _calls.Add(call);
                            }
                        }

                        break;
                }

                // Resolved the same way as in Status: the call's DeviceState, else Busy for a
                // conference caller, else Unknown.
                if (call == null)
                    call = FindCall(m.UniqueId);
                if (call != null)
                    ds = call.DeviceState;
                else if (cc != null)
                    ds = DeviceState.Busy;
                OnCallChanged(new CallChangedEventArgs(call, cc, ds, m));
            }
        }

        /// <summary>
        /// Acts only on replies tagged with this socket's id and matching both the configured
        /// context and extension. It sets DeviceState from the numeric status string.
        /// </summary>
        public override void ExtensionStatus(AMIMessage m)
        {
            if (m.UniqueId.Equals(AsteriskSocketId, StringComparison.OrdinalIgnoreCase))
            {
                if (Config != null && m["Context"].Equals(Config.Context) &&
                    m["Exten"].Equals(Config.Extension.Exten))
                {
                    switch (m["Status"])
                    {
                        // An unknown extension makes the client connect again.
                        case "-1": //extension not found
                            Connect();
                            break;
                        case "0": //idle
                            DeviceState = DeviceState.Available;
                            break;
                        case "1": //inuse
                        case "4": //busy
                        case "8": //ring
                        case "16": //on hold
                            DeviceState = DeviceState.Busy;
                            break;
                        // Codes 1, 2, 4, 8, 9 and 16 all end in Busy, so the labels in the
                        // comments do not lead to different states.
                        case "2": //busy
                        case "9": //"ringinuse":
                            DeviceState = DeviceState.Busy;
                            break;
                        // -2 and any status string not listed above give Out.
                        case "-2": //unavailable
                        default:
                            DeviceState = DeviceState.Out;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Messages tagged with this socket's id are skipped. Lookups use the ClientBase FindCall,
        /// not this class's version.
        /// </summary>
        public override void Bridge(AMIMessage message)
        {
            if (message.UniqueId.Equals(AsteriskSocketId, StringComparison.OrdinalIgnoreCase)) return;
            var call1 = base.FindCall(message.UniqueId);
            var call2 = base.FindCall(message["Uniqueid2"]);

            if (call1 == null)
            {
                // Status(message) is run so a missing first leg on the user's channel can be
                // created from the bridge message before the second lookup.
                IsMyChannel(message);
                Status(message);
                call1 = base.FindCall(message.UniqueId);
            }

            if (call2 == null)
            {
                IsMyChannel(message);
                call2 = base.FindCall(message["Uniqueid2"]);
            }

            // Only when both legs are tracked is ManualResetEvent(1) signalled and an Up event
            // raised for each leg, first leg first.
            if (call1 != null && call2 != null)
            {
                ManualResetEvent(1);
                OnCallChanged(new CallChangedEventArgs(call1, null, DeviceState.Up, message));
                OnCallChanged(new CallChangedEventArgs(call2, null, DeviceState.Up, message));

            }
        }

        public override void Unlink(AMIMessage message)
        {
        }

        /// <summary>
        /// The whole message is kept as the mailbox counts. No fields are parsed here.
        /// </summary>
        public override void MessageWaiting(AMIMessage m)
        {
            MailboxCounts = m;
        }

        /// <summary>
        /// A caller inside a conference is reported Up. Otherwise the event only fires for a
        /// tracked call whose OnHold is false. It reports that call's conference-caller entry from
        /// the fallback list if one exists, else the call as Up. OnHold itself is not changed.
        /// </summary>
        public override void MusicOnHoldStart(AMIMessage m)
        {
            var conf = ConferenceCalls.FirstOrDefault(c => c.Callers.Any(c2 => c2.UniqueId == m.UniqueId));

            if (conf != null)
            {
                var cc = conf.Callers.FirstOrDefault(c2 => c2.UniqueId == m.UniqueId);
                if (cc != null)
                {
                    OnCallChanged(new CallChangedEventArgs(null, cc, DeviceState.Up, m));
                }
            }
            else
            {
                var cs = FindCall(m.UniqueId);
                if (cs != null && cs.OnHold == false)
                {
                    var cc = FindConferenceCaller(m.UniqueId);
                    if (cc != null)
                    {
                        OnCallChanged(new CallChangedEventArgs(null, cc, cc.DeviceState, m));
                    }
                    else
                    {
                        OnCallChanged(new CallChangedEventArgs(cs, null, DeviceState.Up, m));
                    }
                }
            }
        }

        /// <summary>
        /// Same routing as MusicOnHoldStart, but without the OnHold check, so any tracked call
        /// produces an event.
        /// </summary>
        public override void MusicOnHoldStop(AMIMessage m)
        {
            var conf = ConferenceCalls.FirstOrDefault(c => c.Callers.Any(c2 => c2.UniqueId == m.UniqueId));

            if (conf != null)
            {
                var cc = conf.Callers.FirstOrDefault(c2 => c2.UniqueId == m.UniqueId);
                if (cc != null)
                {
                    OnCallChanged(new CallChangedEventArgs(null, cc, DeviceState.Up, m));
                }
            }
            else
            {
                var cs = FindCall(m.UniqueId);
                if (cs != null)
                {
                    var cc = FindConferenceCaller(m.UniqueId);
                    if (cc != null)
                    {
                        OnCallChanged(new CallChangedEventArgs(null, cc, cc.DeviceState, m));
                    }
                    else
                    {
                        OnCallChanged(new CallChangedEventArgs(cs, null, DeviceState.Up, m));
                    }
                }
            }
        }

        /// <summary>
        /// Callers are matched by Channel, not Uniqueid. Only the first conference holding that
        /// channel is updated, and the caller's own DeviceState is reported.
        /// </summary>
        public override void ConfbridgeMute(AMIMessage m)
        {
            //A User has been muted
            IConferenceCall call = null;
            foreach (var conferenceCall in ConferenceCalls)
            {
                if (conferenceCall.Callers.Any(c => c.Channel == m["Channel"]))
                {
                    call = conferenceCall;
                    break;
                }
            }

            if (call != null)
            {
                var conferenceCaller = call.Callers.FirstOrDefault(cc => cc.Channel == m["Channel"]);
                if (conferenceCaller != null)
                {
                    conferenceCaller.IsMuted = true;
                    OnCallChanged(new CallChangedEventArgs(null, conferenceCaller, conferenceCaller.DeviceState, m));
                }
            }
        }

        /// <summary>
        /// Mirror of ConfbridgeMute that clears IsMuted.
        /// </summary>
        public override void ConfbridgeUnmute(AMIMessage m)
        {
            //A User has been unmuted
            IConferenceCall call = null;
            foreach (var conferenceCall in ConferenceCalls)
            {
                if (conferenceCall.Callers.Any(c => c.Channel == m["Channel"]))
                {
                    call = conferenceCall;
                    break;
                }
            }

            if (call != null)
            {
                var conferenceCaller = call.Callers.FirstOrDefault(cc => cc.Channel == m["Channel"]);
                if (conferenceCaller != null)
                {
                    conferenceCaller.IsMuted = false;
                    OnCallChanged(new CallChangedEventArgs(null, conferenceCaller, conferenceCaller.DeviceState, m));
                }
            }
        }

        /// <summary>
        /// A message whose Uniqueid is the literal "&lt;null&gt;" is ignored. Otherwise a tracked
        /// call is marked on hold and reported with DeviceState Up.
        /// </summary>
        public override void Hold(AMIMessage m)
        {
            if (IsMyChannel(m) && m.UniqueId != "<null>")
            {
                IAsteriskCall call = FindCall(m.UniqueId);

                if (call != null)
                {
                    call.OnHold = true;
                    OnCallChanged(new CallChangedEventArgs(call, null, DeviceState.Up, m));
                }
            }
        }

        /// <summary>
        /// Clears OnHold on a tracked call and reports Up. Unlike Hold, it has no "&lt;null&gt;"
        /// check.
        /// </summary>
        public override void Unhold(AMIMessage m)
        {
            if (IsMyChannel(m))
            {
                var call = FindCall(m.UniqueId);
                if (call != null)
                {
                    call.OnHold = false;
                    OnCallChanged(new CallChangedEventArgs(call, null, DeviceState.Up, m));
                }
            }
        }

        /// <summary>
        /// Continues when Privilege is "dtmf" or missing. A missing Privilege gives null, and null
        /// == false is false, so no return. Any other Privilege returns.
        /// </summary>
        public override async void ConfbridgeJoin(AMIMessage m)
        {
            if (m.ElementFirstOrDefault("Privilege")?.Equals("dtmf") == false) return;

            // The caller starts Up and unmuted, and Phone records this client's LocalChannel, not
            // the message's channel.
            var conferenceCaller = new ConferenceCaller
            {
                Duration = "0.0",
                State = cs.Up,
                UniqueId = m.UniqueId,
                CallerId = ValidateCallerIdName(m["CallerIDName"], m["CallerIDNum"]),
                ConnectedLineNum = m["ConnectedLineNum"],
                ConnectedLineName = m["ConnectedLineName"],
                Channel = m["Channel"],
                CallerIDNum = m["CallerIDNum"],
                IsMuted = false,
                IsMonitor = false,
                IsTalking = false,
                Phone = LocalChannel
            };


            // After the signal, a ConferenceDtmfNotifier is created for the caller. The caller is
            // then stored in _radarTracker under its Uniqueid, replacing any earlier entry. It is
            // not added to ConferenceCalls or _conferenceCallers here.
            ManualResetEvent(2);

            //Listen to dtmf.
            new ConferenceDtmfNotifier(conferenceCaller, this);

            //Radar Client Callers

            if (!_radarTracker.ContainsKey(m.UniqueId))
                _radarTracker.Add(m.UniqueId, conferenceCaller);
            else
                _radarTracker[m.UniqueId] = conferenceCaller;
        }

        /// <summary>
        /// Only a shutdown message carrying a restart element, with seTimeOut false, changes state:
        /// it moves ConnectState to Reconnecting. An unclean shutdown and every other case leave
        /// the state unchanged.
        /// </summary>
        public override void Shutdown(AMIMessage message)
        {
            if (message.ElementFirstOrDefault("Shutdown")?.Equals("Uncleanly", StringComparison.OrdinalIgnoreCase) ==
                true)
            {
                //Asterisk itself has crashed!
            }
            else if (message.ElementFirstOrDefault("restart") != null && message.seTimeOut == false)
            {
                ConnectState = ConnectState.Reconnecting;
            }
            else
            {
                //Shutting down Asterisk?
            }
        }

        public override void Reload(AMIMessage message)
        {

        }

        public override void Registry(AMIMessage message)
        {
            //A SIP peer has changed state
        }

        /// <summary>
        /// Unregistered and Unreachable peer states on the user's channel make the client connect
        /// again. Other states change nothing.
        /// </summary>
        public override void PeerStatus(AMIMessage message)
        {
            if (IsMyChannel(message))
            {
                switch (message["PeerStatus"])
                {
                    case "Unregistered":
                    case "Unreachable":
                        Connect();
                        break;
                    case "Unknown":
                        break;
                    default:
                        //All happy!
                        break;
                }
            }
        }

        /// <summary>
        /// An "Unable to register channel" log message moves to Reconnecting, unless its Channel
        /// contains CONFERENCEROOM. A message without a Message element is ignored.
        /// </summary>
        public override void LogChannel(AMIMessage message)
        {
            if (message.ElementFirstOrDefault("Message") != null)
            {
                if (message["Message"].Contains("Unable to register channel"))
                {
                    //This event is also sent for the conference room.
                    if (!message["Channel"].Contains("CONFERENCEROOM"))
                        ConnectState = ConnectState.Reconnecting;
                }
            }
        }

        /// <summary>
        /// Any AlarmClear sets Connected, and any Alarm sets Reconnecting, whatever the message
        /// holds.
        /// </summary>
        public override void AlarmClear(AMIMessage message)
        {
            ConnectState = ConnectState.Connected;
        }

        public override void Alarm(AMIMessage message)
        {
            ConnectState = ConnectState.Reconnecting;
        }

        public override void UnParkedCall(AMIMessage message)
        {
        }

        public override void SetCdrUserField(AMIMessage message)
        {
            if (IsMyChannel(message.AsteriskMonkeyPatchOldMessagesDialString()) && message[3] == "acsuccess" &&
                message[2] == "11" && message[4] != "<none>")
            {
                if (message[4] == FeatureCodes.QueueLogin)
                {
                    // Each matching code calls the parameterless queue overload. A code that
                    // matches none does nothing.
                    AddToQueue();
                }
                else if (message[4] == FeatureCodes.QueueLogout)
                {
                    RemoveFromQueue();
                }
                else if (message[4] == FeatureCodes.QueuePause)
                {
                    PauseInQueue();
                }
                else if (message[4] == FeatureCodes.QueueUnpause)
                {
                    UnpauseInQueue();
                }
            }
        }

        /// <summary>
        /// FriendlyName is element 2 plus a space plus the modifier. For example, "200" gives "200
        /// (Outgoing Call)" while Ringing, and "200 " with a trailing space otherwise. Element 1
        /// then picks the new DeviceState. Any other token keeps the current one.
        /// </summary>
        public override void Rename(AMIMessage message)
        {
            if (IsMyChannel(message))
            {
                var modifier = "";

                if (DeviceState == DeviceState.Ringing)
                    modifier = "(Outgoing Call)";

                FriendlyName = message[2] + " " + modifier;

                switch (message[1])
                {
                    case "(Hold)":
                        DeviceState = DeviceState.Hold;
                        break;
                    case "(8)":
                        DeviceState = DeviceState.Ringing;
                        break;
                    case "(4)":
                        DeviceState = DeviceState.Busy;
                        break;
                    case "(16)":
                        DeviceState = DeviceState.Up;
                        break;
                }
            }
        }

        public override void ParkedCall(AMIMessage message)
        {
        }

        /// <summary>
        /// Messages tagged with this socket's id are skipped. When neither leg is tracked,
        /// NewChannel may create one from this message, but only for the user's channel and a
        /// matching state.
        /// </summary>
        public override void Link(AMIMessage message)
        {
            if (message.UniqueId.Equals(AsteriskSocketId, StringComparison.OrdinalIgnoreCase)) return;

            var call1 = FindCall(message.UniqueId);
            var call2 = FindCall(message["Uniqueid2"]);

            if (call1 == null && call2 == null)
            {
                NewChannel(message);
                call1 = FindCall(message.UniqueId);
                call2 = FindCall(message["Uniqueid2"]);
            }

            // A leg counts as active only when OnHold is false and State is not Hold. An active
            // leg is looked up again and reported Up. Otherwise, if it is a conference caller, an
            // event with a null call and null caller carries that caller's DeviceState.
            if (call1 != null && call1.OnHold == false && call1.State != cs.Hold)
                OnCallChanged(new CallChangedEventArgs(FindCall(message.UniqueId), null, DeviceState.Up, message));
            else
            {
                var cc = FindConferenceCaller(message.UniqueId);
                if (cc != null)
                {
                    OnCallChanged(new CallChangedEventArgs(null, null, cc.DeviceState, message));
                }
            }

            // The second leg, from Uniqueid2, goes through the same test independently, so one
            // message can raise two events.
            if (call2 != null && call2.OnHold == false && call2.State != cs.Hold)
                OnCallChanged(new CallChangedEventArgs(FindCall(message["Uniqueid2"]), null, DeviceState.Up, message));
            else
            {
                var cc = FindConferenceCaller(message["Uniqueid2"]);
                if (cc != null)
                {
                    OnCallChanged(new CallChangedEventArgs(null, null, cc.DeviceState, message));
                }
            }
        }

        /// <summary>
        /// Skips leaves with Duration "0.0". A missing Duration counts as "" and is processed. A
        /// Hangup caller is built only when Privilege is "dtmf", and its DefaultStateChanged
        /// handler is attached before the notification so the handler sees it.
        /// </summary>
        public override void Leave(AMIMessage message)
        {
            if (IsMyChannel(message))
            {
                if ((message["Duration"] ?? "") != "0.0")
                {
                    ConferenceCaller conferenceCaller = null;
                    var privilege = message.ElementFirstOrDefault("Privilege");
                    if (privilege == "dtmf")
                    {
                        conferenceCaller = new ConferenceCaller
                        {
                            Duration = (message["Duration"] ?? ""),
                            State = cs.Hangup,
                            UniqueId = message.UniqueId,
                            CallerId = ValidateCallerIdName(message["CallerIDName"], message["CallerIDNum"]),
                            ConnectedLineNum = message["ConnectedLineNum"],
                            ConnectedLineName = message["ConnectedLineName"],
                            Channel = message["Channel"],
                            CallerIDNum = message["CallerIDNum"],
                            IsMuted = false,
                            IsMonitor = false,
                            IsTalking = false,
                            Phone = (message.AsteriskMonkeyPatchOldMessagesDialString() ?? "")
                        };

                        conferenceCaller.StateChanged += conferenceCaller.DefaultStateChanged;
                        conferenceCaller.NotifyStateChanged(this);
                    }

                    // An existing radar entry for this Uniqueid is replaced by the new caller.
                    // When Privilege was not dtmf, it is replaced by null.
                    if (_radarTracker.ContainsKey(message.UniqueId))
                    {
                        _radarTracker[message.UniqueId] = conferenceCaller;
                        if (conferenceCaller != null)
                            ((ConferenceCaller)_radarTracker[message.UniqueId]).Duration =
                                conferenceCaller.Duration;
                    }
                }
            }
        }

        public override void Join(AMIMessage message)
        {
            if (IsMyChannel(message))
            {
                // Unlike ConfbridgeJoin, a missing Privilege stops here. Only an explicit "dtmf"
                // value continues to base.Join and the signal.
                var privilege = message.ElementFirstOrDefault("Privilege");
                if (privilege != null && privilege == "dtmf")
                {
                    base.Join(message);

                    var conferenceCaller = new ConferenceCaller
                    {
                        Duration = "0.0",
                        State = cs.Unknown,
                        UniqueId = message.UniqueId,
                        CallerId = ValidateCallerIdName(message["CallerIDName"], message["CallerIDNum"]),
                        ConnectedLineNum = message["ConnectedLineNum"],
                        ConnectedLineName = message["ConnectedLineName"],
                        Channel = message["Channel"],
                        CallerIDNum = message["CallerIDNum"],
                        IsMuted = true,
                        IsMonitor = false,
                        IsTalking = false,
                        Phone = (message.AsteriskMonkeyPatchOldMessagesDialString() ?? "")
                    };

                    ManualResetEvent(2);
                }
            }
        }

        /// <summary>
        /// The checked channel is the message Channel, switched to DestinationChannel when that
        /// equals LocalChannel.
        /// </summary>
        public override void Cdr(AMIMessage message)
        {
            if (IsMyChannel(message))
            {
                var channel = message["Channel"];

                if (message["DestinationChannel"] == LocalChannel)
                {
                    channel = message["DestinationChannel"];
                }


                // A rejected record, element 2 "13" and element 3 "acrejected", on a channel other
                // than LocalChannel stores its CallerID, or "" when missing. An ivr-VMAIN record
                // with element 2 "4" and a DisplayName other than "Phone" moves to Reconnecting.
                if (message[2] == "13" && message[3] == "acrejected" && channel != LocalChannel)
                {
                    LastRejectedCallerIDNum = message.ElementFirstOrDefault("CallerID") ?? "";
                }
                else if (message["Destination"] == "ivr-VMAIN" && message["DisplayName"] != "Phone" && message[2] == "4")
                {
                    ConnectState = ConnectState.Reconnecting;
                }
            }
        }

        /// <summary>
        /// Only writes a debug line. Queue member state is not changed by this event.
        /// </summary>
        public override void QueueMemberStatus(AMIMessage message)
        {
            // Note: This Event is sent when the Queue dials a member. 

            global::System.Diagnostics.Debug.Print("QueueMemberStatus event \r\n" + GetType() + " " + GetType().Name);
        }

        public override void QueueMemberPause(AMIMessage message)
        {
            // Note: This Event is sent when a queue member calls FeatureCodes.QueuePause or QueueUnpause.

            global::System.Diagnostics.Debug.Print("QueueMemberPause event \r\n" + GetType() + " " + GetType().Name);
        }

        /// <summary>
        /// Callers are matched by Channel across all conferences. TalkingStatus "on" sets
        /// IsTalking, and any other value, including a missing one, clears it. Only the first match
        /// is updated and reported.
        /// </summary>
        public override void ConfbridgeTalking(AMIMessage m)
        {
            //A User is talking
            foreach (var conferenceCall in ConferenceCalls)
            {
                foreach (var conferenceCaller in conferenceCall.Callers)
                {
                    if (conferenceCaller.Channel == m["Channel"])
                    {
                        if (m["TalkingStatus"] == "on")
                        {
                            conferenceCaller.IsTalking = true;
                        }
                        else
                        {
                            conferenceCaller.IsTalking = false;
                        }

                        OnCallChanged(new CallChangedEventArgs(null, conferenceCaller, conferenceCaller.DeviceState, m));

                        return;
                    }
                }
            }
        }

        /// <summary>
        /// The removed message carries the queue in element 2 and the location in element 3, one
        /// position later than in the added message.
        /// </summary>
        public override void QueueMemberRemoved(AMIMessage message)
        {
            // Removal matches on both queue and location, as adding does.
            var member = QueueMembers.FirstOrDefault(qm => qm.Location == message[3] && qm.Queue == message[2]);

            if (member != null)
                QueueMembers.Remove(member);
        }

        /// <summary>
        /// Numeric fields go through int.Parse, so a missing or non-numeric Penalty, CallsTaken,
        /// LastCall, Status or Paused throws and nothing is added. Membership is parsed by enum
        /// name, ignoring case.
        /// </summary>
        public override void QueueMemberAdded(AMIMessage message)
        {
            // A location already present in this queue is not added again; the same interface in
            // another queue is a membership of its own.
            var member = QueueMembers.FirstOrDefault(qm => qm.Location == message[2] && qm.Queue == message[1]);

            if (member == null)
                QueueMembers.Add(new QueueMember
                {
                    Queue = message[1],
                    Location = message[2],
                    MemberName = message["MemberName"],
                    StateInterface = message["StateInterface"],
                    Penalty = int.Parse(message["Penalty"]),
                    CallsTaken = int.Parse(message["CallsTaken"]),
                    LastCall = int.Parse(message["LastCall"]),
                    Status = (QueueMember.QueueStatus)int.Parse(message["Status"]),
                    Paused = int.Parse(message["Paused"]),
                    Membership = (QueueMember.QueueMembership)Enum.Parse(typeof(QueueMember.QueueMembership), message["Membership"], true)
                });

        }

        /// <summary>
        /// AgentLogOff, AgentDump, AgentConnect, AgentComplete, AgentCalled and AgentCallbackLogOff
        /// record the message through AddAgentCallCode. AgentLogin only writes a debug line.
        /// </summary>
        public override void AgentLogOff(AMIMessage message)
        {
            global::System.Diagnostics.Debug.Print("AgentLogOff event");
            AddAgentCallCode(message);
        }

        public override void AgentLogin(AMIMessage message)
        {
            global::System.Diagnostics.Debug.Print("AgentLogin event");
        }

        public override void AgentDump(AMIMessage message)
        {
            global::System.Diagnostics.Debug.Print("AgentDump event");
            AddAgentCallCode(message);
        }

        public override void AgentConnect(AMIMessage message)
        {
            global::System.Diagnostics.Debug.Print("AgentConnect event");
            AddAgentCallCode(message);
        }

        public override void AgentComplete(AMIMessage message)
        {
            global::System.Diagnostics.Debug.Print("AgentComplete event");
            AddAgentCallCode(message);
        }

        /// <summary>
        /// After recording the message, a numeric Pair selects an entry in _queuePairs. A
        /// non-numeric or missing Pair leaves FriendlyName and the devices unchanged.
        /// </summary>
        public override void AgentCalled(AMIMessage message)
        {
            //This has all the variables we want for a IAsteriskCall.
            global::System.Diagnostics.Debug.Print("AgentCalled event");
            AddAgentCallCode(message);
            var pair = int.TryParse(message["Pair"], out var pairid) ? _queuePairs[pairid] : null;

            if (pair != null)
            {
                // A found pair renames the client and replaces Extension.Devices with a new
                // collection that holds only one Ringing device built from the pair's extension.
                FriendlyName = pair.Display;

                var device = new Extension(pair.Extension)
                { DeviceState = DeviceState.Ringing };

                Extension.Devices = new Collection<Device>
                {
                    device
                };
            }
        }

        public override void AgentCallbackLogOff(AMIMessage message)
        {
            global::System.Diagnostics.Debug.Print("AgentCallbackLogOff event");
            AddAgentCallCode(message);
        }

        /// <summary>
        /// When the agent logs in via the callback procedure.
        /// </summary>
        /// <param name="message"></param>
        public override void AgentCallbackLogin(AMIMessage message)
        {
            // The queue is cleared first, so it holds exactly these four lines in this order. A
            // missing field interpolates as empty, giving for example "Queue: ".
            messages.Clear();
            messages.Enqueue($"Interface: {message.ElementFirstOrDefault("Interface")}");
            messages.Enqueue($"Extension: {message.ElementFirstOrDefault("Extension")}");
            messages.Enqueue($"Queue: {message.ElementFirstOrDefault("Queue")}");
            messages.Enqueue($"Destination: {message.ElementFirstOrDefault("Destination")}");
        }
        #endregion

        /// <summary>
        /// Ownership is an exact, case-sensitive match of the message's Channel with LocalChannel.
        /// Almost every event handler above relies on this filter.
        /// </summary>
        public bool IsMyChannel(AMIMessage m)
        {
            return m.Channel == LocalChannel;
        }

        public bool IsMyChannel(string channel)
        {
            return channel == LocalChannel;
        }

        public async Task GetMailBoxCountsAsync()
        {
            // Requests the counts for this client's Extension. The reply arrives later through
            // MessageWaiting.
            await GetMailBoxCountsAsync(this.Extension).ConfigureAwait(false);
        }


        /// <summary>
        /// Finds the leaving caller's conference by Uniqueid. The Duration is then applied to a
        /// caller removed from the first conference holding the message's Channel, which may be
        /// another conference.
        /// </summary>
        public override void ConfbridgeLeave(AMIMessage message)
        {
            var conf =
                ConferenceCalls.FirstOrDefault(c => c.Callers.Any(c2 => c2.UniqueId == message.UniqueId));
            if (conf != null)
            {
                var cc = conf.Callers.FirstOrDefault(c2 => c2.UniqueId == message.UniqueId);

                if (cc != null)
                {
                    // The break right after removal stops the loop before it moves on to further
                    // conferences.
                    foreach (var conferenceCall in ConferenceCalls)
                    {
                        if (conferenceCall.Callers.Any(c => c.Channel == message["Channel"]))
                        {
                            ((ConferenceCaller)cc).Duration = message["Duration"];
                            cc.NotifyStateChanged(this);
                            OnCallChanged(new CallChangedEventArgs(null, cc, DeviceState.Up, message));
                            conferenceCall.Callers.Remove(cc);
                            break;
                        }
                    }

                    // A second event is raised only if the caller was not already marked hung up,
                    // so subscribers can see two Up events for one leave.
                    if (cc.IsHangup == false)
                    {
                        cc.IsHangup = true;
                        OnCallChanged(new CallChangedEventArgs(null, cc, DeviceState.Up, message));
                    }
                }
            }
            else
            {
                // Callers outside any conference are only flagged hung up and not up. They are not
                // removed from the fallback list.
                var cc = FindConferenceCaller(message.UniqueId);

                if (cc != null)
                {
                    cc.IsHangup = true;
                    cc.IsUp = false;
                    cc.NotifyStateChanged(this);
                    OnCallChanged(new CallChangedEventArgs(null, cc, DeviceState.Up, message));
                }
            }

            //lets call hangup while we're here...
            if (message["ConnectedLineNum"].Equals("<unknown>") || message["CallerIDNum"].Equals("<unknown>"))
            {
                // HangUp is async void and not awaited, so any retry delay in it runs after this
                // method returns. A message missing ConnectedLineNum throws at the Equals above.
                HangUp(message);
            }
        }

        /// <summary>
        /// The room-only command targets the whole conference. The overloads that take a channel
        /// target one member.
        /// </summary>
        public async Task MuteAllConferenceUser(string confRoom)
        {
            await SendAMIMessageAsync(new ConfBridgeMuteCommand(confRoom)).ConfigureAwait(false);
        }

        public async Task UnmuteAllConferenceUser(string confRoom)
        {
            await SendAMIMessageAsync(new ConfBridgeUnMuteCommand(confRoom)).ConfigureAwait(false);
        }

        public async Task MuteConferenceUser(string channel, string confRoom)
        {
            await SendAMIMessageAsync(new ConfBridgeMuteCommand(channel, confRoom)).ConfigureAwait(false);
        }

        public async Task UnmuteConferenceUser(string channel, string confRoom)
        {
            await SendAMIMessageAsync(new ConfBridgeUnMuteCommand(channel, confRoom)).ConfigureAwait(false);
        }

        /// <summary>
        /// The room name comes from the caller's ConferenceCall, which must be set. A caller with
        /// no conference throws here.
        /// </summary>
        public async Task KickAsync(IConferenceCaller conferenceCaller)
        {
            await SendAMIMessageAsync(new ConfBridgeKickCommand
            {
                UniqueId = conferenceCaller.UniqueId,
                Channel = conferenceCaller.Channel,
                ConferenceRoom = conferenceCaller.ConferenceCall.ConferenceRoomName
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Originates from LocalChannel to the extension, then merges the original call with the
        /// newest other call on LocalChannel. If the handlers have not yet tracked that leg when
        /// the originate returns, no conference is made and nothing is reported.
        /// </summary>
        public async Task AttendedTransferAsync(ICall call, string extension, string context = "from-internal")
        {
            await AddOriginateVarBasedCallAsync(LocalChannel, "channel",
                                                extension,
                                                context, 1, 30000, null, null, null).ConfigureAwait(false);
            // The call now on the local channel is the one just originated: matched by channel, not
            // by Uniqueid as FindCall does, as the newest of the calls other than the one being
            // transferred.
            var localCall = Calls.LastOrDefault(c => c != call && c.LocalChannel == LocalChannel);
            if (localCall != null)
                await CreateDynamicConference(call, localCall).ConfigureAwait(false);
        }

        /// <summary>
        /// Sends the call's channel to the extension in the given context, then hangs up that
        /// channel. The cast throws if the call is not an IAsteriskCall.
        /// </summary>
        public async Task BlindTransferAsync(ICall call, string extension, string context = "acm-do-not-autoanswer")
        {
            await AddOriginateVarBasedCallAsync(call.LocalChannel, "channel",
                                                extension,
                                                context, 1, 30000, null, null, null, null).ConfigureAwait(false);

            await HangupAsync((IAsteriskCall)call).ConfigureAwait(false);
        }

        public async Task HangupAsync(IAsteriskCall call)
        {
            // Hangs up by channel, so every leg sharing that channel name is affected, not just
            // the one call object.
            await SendAMIMessageAsync(new HangupCommand(call.LocalChannel)).ConfigureAwait(false);
        }

        public async Task IgnoreCallAsync(IAsteriskCall call)
        {
            await Task.CompletedTask;
        }

        /// <summary>
        /// Originates from the call's channel to the answer code chosen by Config.CC, with no
        /// auto-answer. LocalChannel goes in the argument slot that CallWithPrimaryPhoneAsync uses
        /// for the outbound caller id.
        /// </summary>
        public async Task AnswerCallAsync(ICall call)
        {
            await AddOriginateVarBasedCallAsync(call.LocalChannel, "channel",
                PhoneConstants.GetAnswerCode(Config.CC),
                "acm-do-not-autoanswer", 1, 30000, null, LocalChannel, null, null).ConfigureAwait(false);
        }

        public async Task AnswerCallYealinkAsync(ICall call)
        {
            // The phone is addressed as "SIP/" plus the call's CallerIDNum, and receives a
            // Key:Answer execute request.
            await SendAMIMessageAsync(new PhoneActionXmlCommand
            {
                XmlString =
                     "<YealinkIPPhoneExecute>" +
                     "<ExecuteItem URI=\"Key:Answer\"/>" +
                     "</YealinkIPPhoneExecute>",
                Variable = "Action",
                Value = "answer_call",
                PhoneChannel = "SIP/" + call.CallerIDNum
            }).ConfigureAwait(false);
        }

        public async Task AnswerCallSipHeadersAsync(ICall call)
        {
            // An AlertInfo header asking the phone to ring and answer is sent first. The same
            // originate as AnswerCallAsync follows, so the header is in place before the answer
            // leg is placed.
            await SendAMIMessageAsync(new PhoneActionCommand(call.CallerIDNum, "AlertInfo", "ring-answer"))
                .ConfigureAwait(false);

            await AddOriginateVarBasedCallAsync(call.LocalChannel, "channel",
                PhoneConstants.GetAnswerCode(Config.CC),
                "acm-do-not-autoanswer", 1, 30000, null,
                LocalChannel, null, null).ConfigureAwait(false);
        }

        /// <summary>
        /// Originates the target's channel into the room in Config.Context. Being async void, it
        /// returns at its first await, and callers cannot await it or observe its exceptions.
        /// </summary>
        public async void AddParticipantToConference(ICall targetCall, string roomNumber, bool asAdmin)
        {
            await AddOriginateVarBasedCallAsync(targetCall.LocalChannel, "channel",
                                                roomNumber, Config.Context, 1, 30000, null, null, null,
                                                true)
                .ConfigureAwait(false);
        }
    }
}
