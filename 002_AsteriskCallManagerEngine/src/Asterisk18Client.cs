/*
 * Tracks the calls, conference participants, queue memberships and voicemail counts of one active
 * phone on an Asterisk server by reacting to Asterisk Manager Interface (AMI) events and sending
 * AMI actions. Once authentication succeeds, the handler set up in the constructor loads the
 * phone's peer details, the current channel status, the mailbox counts and the queue membership,
 * one after another. From then on, event overrides such as NewChannel, DialBegin, NewState, Hold
 * and HangUp keep the call objects current. Calls live in a UniqueId-keyed dictionary mirrored by
 * the bindable ActiveCalls collection. Single adds and removes go through AddActiveCall and
 * RemoveActiveCall, so both stores stay in step and OnCallAdded and OnCallRemoved fire. Conference
 * participants sit in a second dictionary shared by all conference calls, while the action methods
 * build AMIMessage key/value sets for originate, redirect, transfer, queue and ConfBridge
 * commands.
 */
using AsteriskCallManagerPluginAPI;
using AsteriskCallManagerPluginAPI.Events;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace AsteriskCallManagerEngine
{
    /// <summary>
    /// Base class for any client that interfaces with Asterisk Manager.
    /// </summary>
    public class Asterisk18Client : ClientBase, IAMIClient, IAMISocket
    {

        #region Block Calls
        /// <summary>
        /// Chooses the caller-ID name to show. An already set name always wins; otherwise the
        /// offered name is used unless it is null or one of the placeholder forms. For example,
        /// ("", "Front Desk") returns "Front Desk", while ("", "CID:5551234") and ("",
        /// "&lt;unknown&gt;") both return an empty string.
        /// </summary>
        protected static string ValidateCallerIdName(string currentCallerIdName, string callerIdName)
        {
            // Once a call has a name, later connected-line updates cannot overwrite it, because
            // the existing value returns first.
            if (!string.IsNullOrEmpty(currentCallerIdName)) return currentCallerIdName;

            if (callerIdName == null) return string.Empty;
            // "<unknown>", any "CID:"-prefixed text and "device" are placeholders rather than real
            // names, so they collapse to an empty string.
            if (!callerIdName.Equals("<unknown>") && !callerIdName.StartsWith("CID:") && !callerIdName.Equals("device")) return callerIdName;

            return string.Empty;
        }
        #endregion

        #region Call Management
        /// <summary>
        /// Every tracked call, plain or conference, keyed by its Asterisk UniqueId. A call with a
        /// null UniqueId is stored under the empty string, and AddActiveCall and RemoveActiveCall
        /// both use that same key rule.
        /// </summary>
        private readonly HybridDictionary _callsByUniqueId = new HybridDictionary();
        /// <summary>
        /// Conference participants keyed by UniqueId. A single participant object can belong to
        /// several conference calls, so an entry is dropped only when the participant is down to
        /// one conference or none.
        /// </summary>
        private readonly HybridDictionary _conferenceParticipantsByUniqueId = new HybridDictionary();

        /// <summary>
        /// List of all calls.
        ///</summary>
        public ObservableCollection<IAsteriskCall> ActiveCalls { get; } = new ObservableCollection<IAsteriskCall>();

        /// <summary>
        /// Queues the active phone is a member of.
        ///</summary>
        public FullyObservableCollection<QueueMember> QueueMembers { get; set; } = new FullyObservableCollection<QueueMember>();

        /// <summary>
        /// List of all calls.
        ///</summary>
        public List<ICall> Calls => _callsByUniqueId.Values.OfType<ICall>().ToList();

        /// <summary>
        /// List of all conference calls.
        ///</summary>
        public List<IConferenceCall> ConferenceCalls => _callsByUniqueId.Values.OfType<IConferenceCall>().ToList();

        /// <summary>
        /// Both events start with an empty delegate, so Invoke in AddActiveCall and
        /// RemoveActiveCall works even when nobody has subscribed.
        /// </summary>
        public event CallAddedEventHandler OnCallAdded = delegate { };
        public event CallRemovedEventHandler OnCallRemoved = delegate { };

        /// <summary>
        /// A null id returns null before Contains is reached, because HybridDictionary.Contains
        /// throws ArgumentNullException on a null key.
        /// </summary>
        protected IAsteriskCall FindCall(string uId) => uId == null ? null : _callsByUniqueId.Contains(uId) ? (IAsteriskCall)_callsByUniqueId[uId] : null;
        /// <summary>
        /// Same lookup rule as FindCall, applied to the participant dictionary; the same UniqueId
        /// may be present in both dictionaries.
        /// </summary>
        protected IConferenceCaller FindConferenceCaller(string uId) => uId == null ? null : _conferenceParticipantsByUniqueId.Contains(uId) ? (IConferenceCaller)_conferenceParticipantsByUniqueId[uId] : null;

        #endregion

        /// <summary>
        /// Wires the connection lifecycle. Authentication triggers the initial data load,
        /// connecting clears the voicemail counters, and disconnecting drops all call state.
        /// </summary>
        public Asterisk18Client()
        {
            // The four loads run strictly one after another, each awaited before the next. The
            // lambda is async void, so an exception from any of them is not returned to the code
            // that raised OnAuthenticated.
            OnAuthenticated += async (s, m) =>
            {
                await GetMyPhoneInfoAsync();
                await GetInitialStatusAsync();
                await GetMailBoxCountsAsync();
                await PopulateInitialQueueMembership();
            };
            // Voicemail counters are reset to zero on each new connection. GetMailBoxCountsAsync
            // fills them again once authentication completes.
            OnConnected += (s, m) =>
            {
                if (ActivePhone == null) return;
                ActivePhone.NewVoiceMails = 0;
                ActivePhone.OldVoiceMails = 0;
                ActivePhone.UrgVoiceMails = 0;
            };
            // The client is created on the UI thread, whose context is captured here.
            var uiContext = SynchronizationContext.Current;
            // The context captured above is reused for every disconnect. When the client was built
            // with no synchronization context, the clearing runs inline on the raising thread.
            OnDisconnected += (s, m) =>
            {
                // The clearing is put on the UI thread, because ActiveCalls is bound to the
                // view and this event may come from a background thread.
                void Clear()
                {
                    _callsByUniqueId.Clear();
                    ActiveCalls.Clear();
                }
                if (uiContext != null) uiContext.Post(_ => Clear(), null); else Clear();
            };
        }

        /// <summary>
        /// True only while connected and at least one tracked call is in any state other than Down;
        /// a ringing or held call counts as in use.
        /// </summary>
        public bool IsMyPhoneInUse
        {
            get
            {
                return IsConnected && Calls.Any(call => call.State != CallStates.Down);
            }
        }

        /// <summary>
        /// Clears local state around the base Disconnect call. The call dictionary is emptied first
        /// and ActiveCalls last, all on the calling thread, unlike the OnDisconnected handler,
        /// which posts its clearing to the captured context.
        /// </summary>
        public void Disconnect()
        {
            _callsByUniqueId.Clear();
            Disconnect(string.Empty, true);
            QueueMembers.Clear();
            ActiveCalls.Clear();
        }

        /// <summary>
        /// Dials the given feature code from the primary phone with auto-answer on. A blank or
        /// whitespace code falls back to "*45". The bool comes straight from
        /// CallWithPrimaryPhoneAsync.
        /// </summary>
        public async Task<bool> QueueLoginLogout(string featureCode, CancellationToken ct) =>
            await CallWithPrimaryPhoneAsync(string.IsNullOrWhiteSpace(featureCode) ? "*45" : featureCode, true, ct);

        #region QUEUES
        /// <summary>
        /// Our own queue membership: the active phone's extension in the from-queue Local channel form.
        /// </summary>
        private string MyQueueInterface => "Local/" + ActivePhone?.Extension + "@from-queue/n";

        /// <summary>
        /// Adds this phone's own Local interface, from MyQueueInterface, to the named queue.
        /// </summary>
        public async Task<Result> AddMeToQueue(string queueName, int penalty, CancellationToken ct) => await AddToQueue(MyQueueInterface, queueName, penalty, ct);

        /// <summary>
        /// Sends QueueAdd and maps the reply to a Result. The member is always added with Paused
        /// set to "1". An Error reply carries Asterisk's Message (or "Unknown Error") with ". Queue
        /// #" and the queue name appended; a missing or non-Success Response gives the generic
        /// failure text.
        /// </summary>
        public async Task<Result> AddToQueue(string @interface, string queueName, int penalty, CancellationToken ct)
        {
            // No action is sent before authentication; the caller gets an error Result instead.
            if (!IsAuthenticated) return Result.FromError("Not Authenticated");
            AMIMessage m = new AMIMessage
            {
                {"Action", "QueueAdd"},
                {"Interface", @interface ?? string.Empty},
                {"Queue", queueName},
                {"Paused", "1"},
                {"Penalty", penalty.ToString()}
            };

            AMIMessage response = await QueryActionMessageAsync(m, ct);

            // The checks run in this order: no Response key, then an explicit Error, then anything
            // other than Success. Only a Success reply reaches the success Result below.
            if (!response.ContainsKey("Response")) return Result.FromError("AddToQueue command failed.");
            if (response["Response"].Equals("Error")) return Result<string>.FromError((response.ContainsKey("Message") ? response["Message"] : "Unknown Error") + ". Queue #" + queueName);
            if (!response["Response"].Equals("Success")) return Result.FromError("AddToQueue command failed.");

            // For queue "811" and no Message in the reply, the text is "Added interface to queue.
            // Queue #811".
            return Result.FromSuccess((response.ContainsKey("Message") ? response["Message"] : "Added interface to queue") + ". Queue #" + queueName);
        }

        /// <summary>
        /// The Me variants below all pass MyQueueInterface as the interface, so they act only on
        /// this phone's own queue membership.
        /// </summary>
        public async Task<Result> RemoveMeFromQueue(string queueName, CancellationToken ct) => await RemoveFromQueue(MyQueueInterface, queueName, ct);

        public async Task<Result> PauseMeInQueue(string queueName, CancellationToken ct, string reason) => await PauseResumeQueueMember(MyQueueInterface, queueName, true, ct, reason);

        public async Task<Result> UnPauseMeInQueue(string queueName, CancellationToken ct) => await PauseResumeQueueMember(MyQueueInterface, queueName, false, ct);

        public async Task<Result> PauseQueueMember(string @interface, string queueName, CancellationToken ct, string reason) => await PauseResumeQueueMember(@interface, queueName, true, ct, reason);

        public async Task<Result> UnPauseQueueMember(string @interface, string queueName, CancellationToken ct) => await PauseResumeQueueMember(@interface, queueName, false, ct);

        /// <summary>
        /// Passing a null queue leaves the Queue key out of QueuePause. Asterisk then applies the
        /// pause to every queue the interface belongs to.
        /// </summary>
        public async Task<Result> PauseAllMyQueues(CancellationToken ct, string reason) => await PauseMeInQueue(null, ct, reason);

        /// <summary>
        /// Same null-queue rule as PauseAllMyQueues, but unpausing.
        /// </summary>
        public async Task<Result> UnPauseAllMyQueues(CancellationToken ct) => await UnPauseMeInQueue(null, ct);

        public async Task<Result<List<QueueMember>>> GetMyMemberQueuesAsync() => await GetMyMemberQueuesAsync(CancellationToken.None);

        public async Task<Result<List<QueueMember>>> GetMyMemberQueuesAsync(CancellationToken ct) => await GetMemberQueuesAsync(ActivePhone?.Extension ?? string.Empty, ct);

        #endregion

        #region Actions
        /// <summary>
        /// CallAsync an outside number using the Primary phone. We always use the Primary phone so that we know which context to apply.
        /// </summary>
        /// <param name="numberToCall"></param>
        /// <param name="autoAnswer"></param>
        public async Task<bool> CallWithPrimaryPhoneAsync(string numberToCall, bool autoAnswer, CancellationToken ct, string context = null, string outboundCallerId = null)
        {
            // Returns false without sending anything when not authenticated.
            if (!IsAuthenticated) return false;
            var onlyNumbers = Utils.GetDialableChars(numberToCall);
            // Only numbers of 10 or more dialable characters get the server prefix. For example,
            // "5551234567" becomes Prefix + "5551234567", while extension "1001" is dialled as is.
            // With no ActiveServer the null prefix concatenates as empty.
            if (onlyNumbers.Length >= 10)
            {
                onlyNumbers = ActiveServer?.Prefix + onlyNumbers;
            }
            // The connected-line number shown to the phone is the unprefixed dialable number, not
            // the prefixed Exten value.
            string addHeader = $"CONNECTEDLINE(num)={Utils.GetDialableChars(numberToCall)}";

            // The three SIP header variables carry the double-underscore prefix, which Asterisk
            // uses for variables inherited by every channel spawned from this one, so the headers
            // reach the phone's leg.
            if (autoAnswer)
            {
                addHeader += ",__SIPADDHEADER51=Alert-Info:info=alert-autoanswer";
                addHeader += ",__SIPADDHEADER52=Alert-Info:answer-after=0";
                addHeader += ",__SIPADDHEADER53=Call-info:answer-after=0";
            }
            // Originate rings the active phone's own channel first; once it answers, Asterisk
            // dials Exten in the phone's context, or in "from-internal" when the phone reported
            // none.
            AMIMessage m = new AMIMessage
            {
                {"Action", "Originate"},
                {"Channel", ActivePhone?.Channel ?? string.Empty},
                {"Context", string.IsNullOrWhiteSpace(ActivePhone?.Context) ? "from-internal" : ActivePhone.Context},
                {"Exten", onlyNumbers},
                {"Priority", "1"},
                {"Timeout", "30000"},
                {"Variable", addHeader}
            };
            // An explicit context argument replaces whatever context was chosen above, including
            // the phone's own.
            if (!string.IsNullOrWhiteSpace(context)) m["Context"] = context;
            if (!string.IsNullOrWhiteSpace(outboundCallerId)) m.Add("CallerID", outboundCallerId);

            AMIMessage response = await QueryActionMessageAsync(m, ct);
            // Success is judged loosely: only a reply whose Response is exactly "Error" returns
            // false, so a reply with no Response at all counts as true.
            return response.TryGetValue<string>("Response", null) != "Error";
        }

        /// <summary>
        /// Roll two calls together.
        /// </summary>
        /// <param name="sourceCall"></param>
        /// <param name="targetCall"></param>
        public async Task CreateDynamicConference(ICall sourceCall, ICall targetCall)
        {
            // Turns a two-party call plus a third call into a conference in four AMI steps,
            // returning early when not authenticated. Both legs of sourceCall are redirected into
            // the conference-setup dialplan with exten "420", the room number is read back, and
            // then both far ends are redirected into that room. A null sourceCall sends empty
            // channels in the first two actions, while targetCall must not be null.
            if (!IsAuthenticated) return;
            AMIMessage redirect = new AMIMessage
            {
                {"Action", "Redirect"},
                {"Channel", sourceCall?.Channel ?? ""},
                {"Context", "acm-create-conference"},
                {"ExtraChannel", sourceCall?.BridgedChannel ?? ""},
                {"ExtraContext" , "acm-wait"},
                {"Exten", "420"},
                {"ExtraExten", "420"},
                {"Priority", "1"},
                {"ExtraPriority", "1"}
            };

            // The first Redirect moves both legs at once: the phone's channel goes to
            // acm-create-conference and its bridged partner goes to acm-wait.
            await SendMessageAsync(redirect);

            AMIMessage m = new AMIMessage
            {
                {"Action", "GetVar"},
                {"Channel", sourceCall?.Channel ?? ""},
                {"Variable", "dest-conf"}
            };

            // The room is read from the dest-conf channel variable on the source channel, after
            // the redirect above has been sent. This is the only awaited reply in the method; the
            // redirects are sent without reading a response.
            AMIMessage response = await QueryActionMessageAsync(m);

            // Only a Success reply carries the Value holding the room.
            if (response.TryGetValue<string>("Response", null) == "Success")
            {
                // The room value is then used as the Exten for both acm-add-user-to-conf redirects
                // below.
                var conferenceRoom = response["Value"];

                // The source call's far end, its bridged channel, is moved into the room only when
                // a source call was given.
                if (sourceCall != null)
                {
                    AMIMessage sourceRedirect = new AMIMessage
                    {
                        {"Action", "Redirect"},
                        {"Channel", sourceCall.BridgedChannel},
                        {"Exten", conferenceRoom},
                        {"Context", "acm-add-user-to-conf"},
                        {"Priority", "1"}
                    };
                    await SendMessageAsync(sourceRedirect);
                }

                AMIMessage targetRedirect = new AMIMessage
                {
                    {"Action", "Redirect"},
                    {"Channel", targetCall.BridgedChannel},
                    {"Exten", conferenceRoom},
                    {"Context", "acm-add-user-to-conf"},
                    {"Priority", "1"}
                };
                // The target call is marked Up before its far end is redirected, so a
                // still-ringing target shows as connected at once.
                targetCall.State = CallStates.Up;
                await SendMessageAsync(targetRedirect);
            }
        }

        /// <summary>
        /// Call using the primary phone
        /// </summary>
        /// <returns></returns>
        public async Task CallVoiceMailAsync() => await CallWithPrimaryPhoneAsync(ActiveServer?.FeatureCodes?.FirstOrDefault(o => o.IsVoiceMail)?.Code ?? "*97", true, CancellationToken.None);

        /// <summary>
        /// Sends QueueRemove and maps the reply to a Result. It uses the same ordered Response
        /// checks as AddToQueue, except that an unrecognised Response value falls through to the
        /// final failure line.
        /// </summary>
        public async Task<Result> RemoveFromQueue(string @interface, string queueName, CancellationToken ct)
        {
            if (!IsAuthenticated) return Result<string>.FromError("Not Authenticated");
            AMIMessage m = new AMIMessage
            {
                {"Action", "QueueRemove"},
                {"Interface", @interface ?? string.Empty},
                {"Queue", queueName},
            };

            AMIMessage response = await QueryActionMessageAsync(m, ct);

            if (!response.ContainsKey("Response")) return Result<string>.FromError("RemoveFromQueue command failed.");
            if (response["Response"].Equals("Error")) return Result<string>.FromError(response.ContainsKey("Message") ? response["Message"] : "Unknown");
            if (response["Response"].Equals("Success")) return Result<string>.FromSuccess(response.ContainsKey("Message") ? response["Message"] : "Removed from queue");

            return Result<string>.FromError("RemoveFromQueue command failed.");
        }
        /// <summary>
        /// Populates the QueueMembers Observable Collection with any queues I'm already in. This shows a tool tip before Asterisk generates an event.
        /// </summary>
        /// <returns></returns>
        private async Task PopulateInitialQueueMembership()
        {
            // Runs once after authentication. On success every returned membership is appended to
            // QueueMembers, and on error the collection is left unchanged; nothing here removes
            // entries already present.
            var queueMembersResult = await GetMyMemberQueuesAsync();
            if (!queueMembersResult.HasError)
            {
                foreach (var queueMemberRecord in queueMembersResult.Value)
                {
                    QueueMembers.Add(queueMemberRecord);
                }
            }
        }

        /// <summary>
        /// Shared body for every pause and unpause method. The Paused value is the bool's string
        /// form, and both Reason and Queue are added only when they are non-null.
        /// </summary>
        private async Task<Result<string>> PauseResumeQueueMember(string @interface, string queueName, bool paused, CancellationToken ct, string reason = null)
        {
            if (!IsAuthenticated) return Result<string>.FromError("Not Authenticated");

            // The Me methods pass our own membership, MyQueueInterface, as @interface.
            AMIMessage m = new AMIMessage
            {
                {"Action", "QueuePause"},
                {"Interface", @interface ?? string.Empty},
                {"Paused", paused.ToString()},
            };
            if (reason != null) m.Add("Reason", reason);
            if (queueName != null) m.Add("Queue", queueName);

            AMIMessage response = await QueryActionMessageAsync(m, ct);

            // As in RemoveFromQueue, only Error and Success replies are recognised. Anything else,
            // including a missing Response, ends at the generic failure below.
            if (response.ContainsKey("Response"))
            {
                if (response["Response"].Equals("Error"))
                {
                    return Result<string>.FromError(response.ContainsKey("Message") ? response["Message"] : "Unknown");
                }
                if (response["Response"].Equals("Success"))
                {
                    return Result<string>.FromSuccess(response.ContainsKey("Message") ? response["Message"] : "Added to queue");
                }
            }

            return Result<string>.FromError("QueuePause command failed.");
        }

        /// <summary>
        /// Gets the queues currently joined by the specified extension.
        /// </summary>
        /// <param name="extension">The extension to check.</param>
        /// <param name="ct">The cancellation token.</param>
        /// <returns>A list of queue names the extension has joined.</returns>
        public async Task<Result<List<QueueMember>>> GetMemberQueuesAsync(string extension, CancellationToken ct)
        {
            // Asks QueueStatus for one member, using the same "Local/{extension}@from-queue/n"
            // interface form as MyQueueInterface, so the results line up with this phone's own
            // queue membership.
            AMIMessage m = new AMIMessage
            {
                { "Action", "QueueStatus" },
                { "Member", "Local/" + extension + "@from-queue/n" }
            };

            // Collects every reply message up to and including the one whose Event is
            // QueueStatusComplete.
            List<AMIMessage> response = (await QueryActionMessageAsync(m, msg => msg.ContainsKey("Event") && msg["Event"] == "QueueStatusComplete", ct)).ToList();

            // If the complete marker never arrived, for example after cancellation, the partial
            // list is discarded and an error is returned.
            if (!response.Any(o => o.ContainsValue("QueueStatusComplete"))) return Result<List<QueueMember>>.FromError("QueuePause command failed.");

            // Only messages holding the value "QueueMember" in any field become QueueMember
            // records; the complete event and other status events are skipped.
            return Result<List<QueueMember>>.FromSuccess((from o in response
                                                          where o.ContainsValue("QueueMember")
                                                          select o).Select(responseMessage => new QueueMember
                                                          {
                                                              // Paused is true only when the field is exactly "1".
                                                              // Any missing text field becomes an empty string
                                                              // rather than null.
                                                              IsPaused = responseMessage.ContainsKey("Paused") && responseMessage["Paused"] == "1",
                                                              MemberName = responseMessage.ContainsKey("Name") ? responseMessage["Name"] : string.Empty,
                                                              QueueName = responseMessage.ContainsKey("Queue") ? responseMessage["Queue"] : string.Empty,
                                                              Location = responseMessage.ContainsKey("Location") ? responseMessage["Location"] : string.Empty,
                                                              StateInterface = responseMessage.ContainsKey("StateInterface") ? responseMessage["StateInterface"] : string.Empty
                                                          }).ToList());
        }
        #endregion

        /// <summary>
        /// Rejects null, the "s" extension and "&lt;unknown&gt;" as caller numbers. Callers then
        /// fall back to another field such as Exten, DNID or an empty string.
        /// </summary>
        private static bool IsValidCallerIdNumber(string number) => number != null && number != "s" && number != "<unknown>"; // Invalid caller Ids

        #region AMI Event Handlers

        /// <summary>
        /// Handles a channel hangup in two independent passes: one over the conference participant
        /// registry and one over the call registry. A single UniqueId can hit both. The method is
        /// async void because it may await a mailbox refresh.
        /// </summary>
        public override async void HangUp(AMIMessage m)
        {
            var uId = m.TryGetValue<string>("Uniqueid", null);

            // The participant is marked Down and detached from every conference listing that
            // UniqueId, then removed from the participant registry.
            var conferenceCaller = FindConferenceCaller(uId);
            if (conferenceCaller != null)
            {
                conferenceCaller.EndTime = DateTime.Now;
                conferenceCaller.State = CallStates.Down;
                foreach (var conferenceCall in ConferenceCalls)
                {
                    if (conferenceCall.Participants.FirstOrDefault(o => o.UniqueId == uId) != null)
                        conferenceCall.RemoveParticipant(conferenceCaller);
                }

                if (conferenceCaller.UniqueId != null && _conferenceParticipantsByUniqueId.Contains(conferenceCaller.UniqueId))
                    _conferenceParticipantsByUniqueId.Remove(conferenceCaller.UniqueId);

            }

            // RemoveCall sets EndTime and Down, detaches any conference participants, and takes
            // the call out of ActiveCalls and the dictionary.
            var asteriskCall = FindCall(uId);
            if (asteriskCall != null)
            {
                RemoveCall(asteriskCall);
                var call = asteriskCall as ICall;

                if (call != null)
                {
                    // A hangup of a call whose number is "*97", a dialled voicemail session,
                    // refreshes the mailbox counts so the voicemail counters reflect what was
                    // listened to.
                    if (call.CallerIdNum?.Equals("*97") ?? false)
                    {
                        await GetMailBoxCountsAsync();
                    }
                }
            }
        }


        /// <summary>
        /// Takes no action for this event.
        /// </summary>
        public override void NewExten(AMIMessage m)
        {
        }

        /// <summary>
        /// Starts tracking a new call for each new channel on this phone, always in the Ringing
        /// state. Channels of other phones are ignored by IsMyChannel.
        /// </summary>
        public override void NewChannel(AMIMessage m)
        {
            if (!IsMyChannel(m)) return;
            var call = new Call(this)
            {
                Channel = m.TryGetValue<string>("Channel", null),
                UniqueId = m.TryGetValue<string>("Uniqueid", null),
                State = CallStates.Ringing
            };
            var exten = m.TryGetValue<string>("Exten", null);
            // For a new channel, Exten holds the dialled number. An invalid or missing Exten
            // leaves CallerIdNum at whatever Call's constructor set.
            call.CallerIdNum = exten != null && IsValidCallerIdNumber(exten) ? exten : call.CallerIdNum;
            // A dialled feature code, e.g. *97 for voicemail, is marked so it is not looked up as a caller.
            call.IsFeatureCode = exten != null && (ActiveServer?.FeatureCodes?.Any(f => !string.IsNullOrEmpty(f.Code) &&
                (f.ExactMatch ? exten == f.Code : exten.StartsWith(f.Code))) ?? false);
            // AddActiveCall uses HybridDictionary.Add, which throws ArgumentException if a call
            // with the same UniqueId is already tracked.
            AddActiveCall(call);
        }

        /// <summary>
        /// Updates the caller number and name of an existing call on this phone when Asterisk
        /// reports a new connected line. If the tracked object is a conference call, the channel
        /// has left the conference, so it is replaced by a fresh plain Call in the Up state.
        /// </summary>
        public override void NewConnectedLine(AMIMessage m)
        {
            if (!IsMyChannel(m)) return;
            var call = FindCall(m.TryGetValue<string>("Uniqueid", null));
            if (call == null) return;
            if (call is IConferenceCall)
            {
                // Removing before adding matters: AddActiveCall reuses the same UniqueId key, and
                // HybridDictionary.Add throws while the old entry is still present.
                RemoveCall(call);
                call = new Call(this)
                {
                    Channel = m.TryGetValue<string>("Channel", null),
                    UniqueId = m.TryGetValue<string>("Uniqueid", null),
                    State = CallStates.Up
                };
                AddActiveCall(call);
            }

            var icall = call as ICall;
            if (icall != null)
            {
                // Feature-code calls keep the dialled code as their number instead of taking the
                // connected line.
                if (!icall.IsFeatureCode)
                {
                    var connectedId = m.TryGetValue<string>("ConnectedLineNum", null);
                    // Because && binds tighter than ||, the number is taken when it is valid and
                    // differs from the channel's own CallerIDNum, or when it is shorter than 7
                    // characters. For example, a connected "1002" equal to CallerIDNum is still
                    // taken (length 4), while an equal "5551234567" is not.
                    if (connectedId != null && (IsValidCallerIdNumber(connectedId) && connectedId != m.TryGetValue<string>("CallerIDNum", null) || connectedId?.Length < 7))
                    {
                        icall.CallerIdNum = connectedId;
                    }
                }

                // ValidateCallerIdName keeps any name the call already has, so only the first
                // usable connected-line name sticks.
                icall.CallerIdName = ValidateCallerIdName(icall.CallerIdName, m.TryGetValue<string>("ConnectedLineName", null));
            }
        }

        /// <summary>
        /// Ends a call locally without sending anything to Asterisk. For a conference call it first
        /// unregisters participants that belong to at most one conference, then detaches every
        /// participant.
        /// </summary>
        public void RemoveCall(IAsteriskCall asteriskCall)
        {
            if (asteriskCall is IConferenceCall conferenceCall)
            {
                foreach (var participant in conferenceCall.Participants)
                {
                    if (participant.UniqueId != null && participant.ConferenceCalls.Count <= 1 && _conferenceParticipantsByUniqueId.Contains(participant.UniqueId))
                        _conferenceParticipantsByUniqueId.Remove(participant.UniqueId);
                }

                // Participants are copied to a separate list first, because RemoveParticipant
                // changes the collection that would otherwise be enumerated while items are
                // removed.
                var participants =
                    new List<IConferenceCaller>(conferenceCall.Participants.ToList());
                participants.ForEach(o => conferenceCall.RemoveParticipant(o));
            }

            asteriskCall.EndTime = DateTime.Now;
            asteriskCall.State = CallStates.Down;
            RemoveActiveCall(asteriskCall);
        }


        /// <summary>
        /// Takes no action for this event.
        /// </summary>
        public override void NewCallerId(AMIMessage m)
        {
        }

        /// <summary>
        /// Occurs when we don't have a phone specified and a session is setup but no phone is discovered.
        /// </summary>
        /// <param name="m"></param>
        public override void Status(AMIMessage m)
        {
        }

        /// <summary>
        /// Links both ends of a dial. The destination call records the source channel as its
        /// bridged channel, and the source call records the destination channel, so later transfers
        /// and holds can find the other leg.
        /// </summary>
        public override void DialBegin(AMIMessage m)
        {
            if (FindCall(m.TryGetValue<string>("DestUniqueid", null)) is ICall destCall)
            {
                destCall.BridgedChannel = m.TryGetValue<string>("Channel", null);
                destCall.BridgedUniqueId = m.TryGetValue<string>("Uniqueid", null);
            }
            if (FindCall(m.TryGetValue<string>("Uniqueid", null)) is ICall sourceCall)
            {
                sourceCall.BridgedChannel = m.TryGetValue<string>("DestChannel", null);
                sourceCall.BridgedUniqueId = m.TryGetValue<string>("DestUniqueid", null);
            }

            // If the source is currently a conference call, a dial starting from it means the
            // channel has left the conference. It is replaced by a plain Up call labelled with the
            // connected-line number and name.
            var call = FindCall(m.TryGetValue<string>("Uniqueid", null));
            if (call is IConferenceCall)
            {
                RemoveCall(call);
                call = new Call(this)
                {
                    Channel = m.TryGetValue<string>("Channel", null),
                    UniqueId = m.TryGetValue<string>("Uniqueid", null),
                    CallerIdNum = IsValidCallerIdNumber(m.TryGetValue<string>("ConnectedLineNum", null)) ? m.TryGetValue<string>("ConnectedLineNum", null) : "",
                    CallerIdName = ValidateCallerIdName("", m.TryGetValue<string>("ConnectedLineName", null)),
                    State = CallStates.Up
                };
                AddActiveCall(call);
            }
        }

        /// <summary>
        /// Removes a call from both stores and always raises OnCallRemoved, even when the call was
        /// not in ActiveCalls. Removing the KeepTimeAsync loop's membership in ActiveCalls is what
        /// stops that loop.
        /// </summary>
        private void RemoveActiveCall(IAsteriskCall asteriskCall)
        {
            if (ActiveCalls.Contains(asteriskCall)) ActiveCalls.Remove(asteriskCall);
            // The null-to-empty key mirrors AddActiveCall. HybridDictionary.Remove on a missing
            // key does nothing.
            _callsByUniqueId.Remove(asteriskCall.UniqueId ?? string.Empty);
            OnCallRemoved.Invoke(this, new CallEventArgs(asteriskCall));
        }

        /// <summary>
        /// Registers a call in the dictionary, puts it at the top of ActiveCalls so the newest call
        /// is listed first, raises OnCallAdded, and starts its clock loop. A duplicate UniqueId
        /// throws at the dictionary Add before anything else changes.
        /// </summary>
        private void AddActiveCall(IAsteriskCall call)
        {
            _callsByUniqueId.Add(call.UniqueId ?? string.Empty, call);
            ActiveCalls.Insert(0, call);
            OnCallAdded.Invoke(this, new CallEventArgs(call));
            // KeepTimeAsync is async void and is not awaited, so it runs alongside the caller
            // until the call leaves ActiveCalls.
            KeepTimeAsync(call);
        }

        /// <summary>
        /// Refreshes the call's time strings every second while it is an active call.
        /// </summary>
        private async void KeepTimeAsync(IAsteriskCall call)
        {
            // The loop keeps going only for AsteriskCall instances still present in ActiveCalls.
            // Any other IAsteriskCall type returns at once.
            while (call is AsteriskCall asteriskCall && ActiveCalls.Contains(call))
                await asteriskCall.UpdateTime();
        }

        /// <summary>
        /// Swaps one call object for another under the same UniqueId. The original is flagged
        /// CallIgnored before OnCallRemoved fires for it, so handlers of that event already see the
        /// flag.
        /// </summary>
        private void ReplaceActiveCall(IAsteriskCall originalCall, IAsteriskCall newCall)
        {
            // The remove must come before the add, because both objects share a UniqueId and the
            // dictionary Add would throw otherwise.
            originalCall.CallIgnored = true;
            RemoveActiveCall(originalCall);
            AddActiveCall(newCall);
        }

        public override void NewState(AMIMessage m)
        {
            // The state defaults to 0 when the field is absent, but it is applied only when the
            // ChannelState key exists and the number is listed in CallStates.StatesById.
            var state = m.TryGetValue("ChannelState", 0);
            var uId = m.TryGetValue<string>("Uniqueid", null);
            var call = FindCall(uId);
            if (call != null)
            {
                if (m.ContainsKey("ChannelState"))
                {
                    if (CallStates.StatesById.ContainsKey(state)) call.State = CallStates.StatesById[state];
                }
            }

            // The same state is applied to any conference participant carrying this UniqueId, in
            // every conference, in addition to the call itself.
            foreach (var conferenceCall in ConferenceCalls)
            {
                var participant = conferenceCall.Participants.FirstOrDefault(o => o.UniqueId == uId);
                if (participant != null)
                {
                    if (m.ContainsKey("ChannelState"))
                    {
                        if (CallStates.StatesById.ContainsKey(state)) participant.State = CallStates.StatesById[state];
                    }
                }
            }
        }

        /// <summary>
        /// Takes no action for this event.
        /// </summary>
        public override void ExtensionStatus(AMIMessage m)
        {
        }

        /// <summary>
        /// Takes no action for this event.
        /// </summary>
        public override void Bridge(AMIMessage message)
        {
        }


        /// <summary>
        /// Clears the bridged channel and id on both calls named in the unlink, using empty strings
        /// rather than null. Only objects of type Call are touched; conference calls keep their
        /// fields.
        /// </summary>
        public override void Unlink(AMIMessage message)
        {
            var uniqueId1 = message.TryGetValue<string>("Uniqueid1", null);
            var uniqueId2 = message.TryGetValue<string>("Uniqueid2", null);
            if (uniqueId1 != null && _callsByUniqueId.Contains(uniqueId1))
            {
                if (_callsByUniqueId[uniqueId1] is Call call1)
                {
                    call1.BridgedUniqueId = "";
                    call1.BridgedChannel = "";
                }
            }

            // The second id is checked on its own, so an unknown first id still lets the second
            // call be cleared.
            if (uniqueId2 == null) return;
            if (!_callsByUniqueId.Contains(uniqueId2)) return;
            {
                if (_callsByUniqueId[uniqueId2] is Call call2)
                {
                    call2.BridgedUniqueId = "";
                    call2.BridgedChannel = "";
                }
            }
        }

        public override void MessageWaiting(AMIMessage m)
        {
            // Skips only when a Mailbox value is present and its part before "@" is not our
            // extension. A message with no Mailbox compares null to false, so it is processed.
            if (m.TryGetValue<string>("Mailbox", null)?.Split('@')[0].Equals(ActivePhone?.Extension ?? string.Empty) == false) return;
            // Missing New or Old fields keep the current counts, because the existing values are
            // passed as TryGetValue defaults.
            if (ActivePhone == null) return;
            ActivePhone.NewVoiceMails = m.TryGetValue("New", ActivePhone.NewVoiceMails);
            ActivePhone.OldVoiceMails = m.TryGetValue("Old", ActivePhone.OldVoiceMails);
        }

        public override void MusicOnHoldStart(AMIMessage m)
        {
        }

        public override void MusicOnHoldStop(AMIMessage m)
        {
        }
        #endregion

        #region Conferences

        /// <summary>
        /// Reflects a ConfBridge mute on the tracked participant; unknown participants are ignored.
        /// </summary>
        public override void ConfbridgeMute(AMIMessage m)
        {
            var uId = m.TryGetValue<string>("Uniqueid", null);
            var conferenceCaller = FindConferenceCaller(uId);
            if (conferenceCaller != null) conferenceCaller.IsMuted = true;
        }

        /// <summary>
        /// Reflects a ConfBridge unmute on the tracked participant; unknown participants are
        /// ignored.
        /// </summary>
        public override void ConfbridgeUnmute(AMIMessage m)
        {
            var uId = m.TryGetValue<string>("Uniqueid", null);
            var conferenceCaller = FindConferenceCaller(uId);
            if (conferenceCaller != null) conferenceCaller.IsMuted = false;
        }

        /// <summary>
        /// Marks the held channel as Hold, whether it is a call, a conference participant or both.
        /// Every Call whose bridged id is that channel becomes Holding, so the other side of the
        /// call shows that it placed the hold.
        /// </summary>
        public override void Hold(AMIMessage m)
        {
            var uId = m.TryGetValue<string>("Uniqueid", null);
            var asteriskCall = FindCall(uId);

            if (asteriskCall != null)
            {
                asteriskCall.State = CallStates.Hold;
                asteriskCall.HoldStartTime = DateTime.Now;
            }

            var conferenceCaller = FindConferenceCaller(uId);

            if (conferenceCaller != null)
            {
                conferenceCaller.State = CallStates.Hold;
                conferenceCaller.HoldStartTime = DateTime.Now;
            }

            // Only Call instances are scanned, and each whose BridgedUniqueId equals the held id
            // gets the same start time.
            foreach (var c in _callsByUniqueId.Values.OfType<Call>())
            {
                if (c.BridgedUniqueId != uId) continue;
                c.HoldStartTime = DateTime.Now;
                c.State = CallStates.Holding;
            }
        }

        /// <summary>
        /// Reverses Hold across the same three places. The channel itself, any participant and
        /// every bridged Call go back to Up, and their hold start times are cleared.
        /// </summary>
        public override void Unhold(AMIMessage m)
        {
            var uId = m.TryGetValue<string>("Uniqueid", null);
            var asteriskCall = FindCall(uId);

            if (asteriskCall != null)
            {
                asteriskCall.State = CallStates.Up;
                asteriskCall.HoldStartTime = null;
            }

            var conferenceCaller = FindConferenceCaller(uId);

            if (conferenceCaller != null)
            {
                conferenceCaller.State = CallStates.Up;
                conferenceCaller.HoldStartTime = null;
            }

            foreach (var c in _callsByUniqueId.Values.OfType<Call>())
            {
                if (c.BridgedUniqueId != uId) continue;
                c.State = CallStates.Up;
                c.HoldStartTime = null;
            }
        }

        /// <summary>
        /// Registers the joining channel as a participant of every tracked conference with that
        /// room number. If the channel is this phone's own, its plain call is turned into a
        /// ConferenceCall whose participant list is then fetched.
        /// </summary>
        public override async void ConfbridgeJoin(AMIMessage m)
        {
            var uId = m.TryGetValue<string>("Uniqueid", null);
            // Reuses an existing participant object so that one caller shared by several
            // conferences stays a single instance.
            var conferenceCaller = FindConferenceCaller(m["Uniqueid"]) ?? CreateConferenceCaller(m);

            // The participant is stored in the registry only when at least one tracked conference
            // matches the room; otherwise the created object is not kept.
            foreach (var conferenceCall in ConferenceCalls.Where(c => c.RoomNumber == m.TryGetValue<string>("Conference", null)))
            {
                if (!_conferenceParticipantsByUniqueId.Contains(m["Uniqueid"]))
                    _conferenceParticipantsByUniqueId.Add(m["Uniqueid"], conferenceCaller);
                conferenceCall.AddParticipant(conferenceCaller);
            }

            if (IsMyChannel(m))
            {
                // Without a tracked call for this channel there is nothing to convert, so the
                // method ends here.
                if (uId == null || !_callsByUniqueId.Contains(uId)) return;
                if (!(_callsByUniqueId[m["Uniqueid"]] is IAsteriskCall call)) return;
                // The new ConferenceCall is built from the existing call and then swapped in under
                // the same UniqueId through ReplaceActiveCall.
                var conferenceCall = new ConferenceCall(call)
                {
                    RoomNumber = m.TryGetValue<string>("Conference", null),
                    YouAreAdmin = m.TryGetValue<string>("Admin", null) == "Yes",
                    State = CallStates.Up
                };
                ReplaceActiveCall(call, conferenceCall);
                // PopulateConferenceAsync is async void and is not awaited; participants appear as
                // its ConfbridgeList reply arrives.
                PopulateConferenceAsync(conferenceCall);
            }
        }

        /// <summary>
        /// Builds a participant from a ConfbridgeJoin message. Admin and Muted are true only for
        /// the exact value "Yes", and an invalid CallerIDNum falls back to Exten.
        /// </summary>
        private ConferenceCaller CreateConferenceCaller(AMIMessage m)
        {
            var exten = m.TryGetValue<string>("Exten", null);
            var callerIdNum = m.TryGetValue<string>("CallerIDNum", null);
            var conferenceCaller = new ConferenceCaller(this)
            {
                IsAdmin = m.TryGetValue<string>("Admin", null) == "Yes",
                IsMuted = m.TryGetValue<string>("Muted", null) == "Yes",
                State = CallStates.Up,
                Channel = m.TryGetValue<string>("Channel", null),
                UniqueId = m.TryGetValue<string>("Uniqueid", null),
                CallerIdNum = IsValidCallerIdNumber(callerIdNum) ? callerIdNum : exten,
                CallerIdName = ValidateCallerIdName("", m.TryGetValue<string>("CallerIDName", null))
            };
            // Marks the participant as this phone's own channel when the channel name matches.
            conferenceCaller.IsMyPhone = IsMyChannel(m);
            return conferenceCaller;
        }

        #endregion

        /// <summary>
        /// Takes no action for this event; the same holds for the empty handlers that follow.
        /// </summary>
        public override void Shutdown(AMIMessage message)
        {
        }

        public override void Reload(AMIMessage message)
        {
        }

        public override void Registry(AMIMessage message)
        {
        }

        public override void PeerStatus(AMIMessage message)
        {
        }

        public override void LogChannel(AMIMessage message)
        {
        }

        public override void AlarmClear(AMIMessage message)
        {
        }

        public override void Alarm(AMIMessage message)
        {
        }

        public override void UnParkedCall(AMIMessage message)
        {
        }

        public override void SetCdrUserField(AMIMessage message)
        {
        }

        public override void Rename(AMIMessage message)
        {
        }

        public override void ParkedCall(AMIMessage message)
        {
        }

        public override void Link(AMIMessage message)
        {
        }

        public override void Leave(AMIMessage message)
        {
        }

        public override void Join(AMIMessage message)
        {
        }

        public override void Cdr(AMIMessage message)
        {
        }

        /// <summary>
        /// Takes no action; pause changes for this phone are tracked through QueueMemberPause, and
        /// additions and removals through QueueMemberAdded and QueueMemberRemoved.
        /// </summary>
        public override void QueueMemberStatus(AMIMessage message)
        {
            #region Example 

            /*         
 * Event: QueueMemberStatus
Privilege: agent,all
Queue: 811
Location: Local/1016@agents
Membership: static
Penalty: 0
CallsTaken: 0
LastCall: 0
Status: 3
Paused: 1
PausedReason: lunch
InCall: 0
Ringinuse: 1
Event: QueueMemberStatus
Privilege: agent,all
Queue: 8100
Location: PJSIP/BNHGEPK6LU
Membership: static
Penalty: 0
CallsTaken: 7
LastCall: 1411557729
Status: 1
Paused: 0
InCall: 0
Ringinuse: 1

 */
            #endregion
        }

        /// <summary>
        /// Updates the pause flag of this phone's own membership in one queue. Events for other
        /// interfaces, or for queues not in QueueMembers, are ignored. Paused is true only for "1".
        /// </summary>
        public override void QueueMemberPause(AMIMessage message)
        {
            var location = message.TryGetValue<string>("Interface", null);
            var queue = message.TryGetValue<string>("Queue", null);
            var paused = message.TryGetValue<string>("Paused", null);

            if (location != MyQueueInterface) return;

            var queueMember = QueueMembers.FirstOrDefault(o => o.QueueName == queue && o.Location == location);
            if (queueMember == null) return;
            queueMember.IsPaused = paused == "1";
        }

        /// <summary>
        /// Sets IsTalking to true only for TalkingStatus "on" and to false otherwise.
        /// </summary>
        public override void ConfbridgeTalking(AMIMessage m)
        {
            var uId = m.TryGetValue<string>("Uniqueid", null);
            var conferenceCaller = FindConferenceCaller(uId);
            if (conferenceCaller != null) conferenceCaller.IsTalking = m.TryGetValue<string>("TalkingStatus", null) == "on";
        }


        /// <summary>
        /// Removes the membership whose queue and location match the event's Queue and Interface.
        /// There is no own-interface filter here, because QueueMembers only ever receives this
        /// phone's own entries.
        /// </summary>
        public override void QueueMemberRemoved(AMIMessage message)
        {
            var location = message.TryGetValue<string>("Interface", null);
            var queue = message.TryGetValue<string>("Queue", null);
            // The match relies on Location holding the interface string, as set both by
            // QueueMemberAdded and by QueueStatus results.
            var queueMember = QueueMembers.FirstOrDefault(o => o.QueueName == queue && o.Location == location);
            if (queueMember != null) QueueMembers.Remove(queueMember);
        }

        public override void QueueMemberAdded(AMIMessage message)
        {
            #region example
            /*Event: QueueMemberAdded
Privilege: agent,all
Queue: 811
Location: Local/1016@agents
MemberName: IP Softphone Agent/1016
Membership: static
Penalty: 0
CallsTaken: 0
LastCall: 0
Status: 3
Paused: 1
PausedReason: lunch
LoginTime: 1382706759
StateInterface: 1016@Test
Ringinuse: Yes*/
            #endregion

            var location = message.TryGetValue<string>("Interface", null);
            // The event's Interface is stored as the member's Location, matching the form that
            // QueueMemberPause and QueueMemberRemoved search for.
            var queue = message.TryGetValue<string>("Queue", null);
            var paused = message.TryGetValue<string>("Paused", null);
            var name = message.TryGetValue<string>("MemberName", null);
            var stateInterface = message.TryGetValue<string>("StateInterface", null);

            // Memberships of other interfaces are not kept. There is no duplicate check, so an
            // event for a queue already listed adds a second entry.
            if (location != MyQueueInterface) return;

            var queueMember = new QueueMember
            {
                IsPaused = paused == "1",
                MemberName = name,
                QueueName = queue,
                Location = location,
                StateInterface = stateInterface
            };
            QueueMembers.Add(queueMember);
        }



        public override void AgentLogOff(AMIMessage message)
        {
        }

        public override void AgentLogin(AMIMessage message)
        {
        }

        public override void AgentDump(AMIMessage message)
        {
        }

        public override void AgentConnect(AMIMessage message)
        {
        }

        public override void AgentComplete(AMIMessage message)
        {
        }

        public override void AgentCalled(AMIMessage message)
        {
        }

        public override void AgentCallbackLogOff(AMIMessage message)
        {
        }

        public override void AgentCallbackLogin(AMIMessage message)
        {
        }

        #region Information Methods
        /// <summary>
        /// Reads the Channel field and treats a missing one as empty, which never matches.
        /// </summary>
        public bool IsMyChannel(AMIMessage m)
        {
            return IsMyChannel(m.TryGetValue<string>("Channel", null) ?? string.Empty);
        }

        /// <summary>
        /// Matches by substring with the active phone's channel plus "-". With Channel "SIP/1001",
        /// "SIP/1001-0000002a" matches but "SIP/10010-00000031" does not. When ActivePhone is null
        /// the search text is just "-", which any channel name holding a dash contains.
        /// </summary>
        public bool IsMyChannel(string channel) => channel?.Contains(ActivePhone?.Channel + "-") ?? false;

        /// <summary>
        /// Asks for the active phone's SIP peer details and stores its Context and user agent.
        /// Context is later used by CallWithPrimaryPhoneAsync, and the user agent by
        /// AnswerCallAsync; missing fields become empty strings.
        /// </summary>
        private async Task GetMyPhoneInfoAsync()
        {

            AMIMessage m = new AMIMessage
            {
                {"Action", "SIPshowPeer"},
                {"Peer", ActivePhone?.Extension ?? string.Empty},
            };

            AMIMessage response = await QueryActionMessageAsync(m);
            if (ActivePhone != null)
            {
                ActivePhone.Context = response.TryGetValue<string>("Context", null) ?? string.Empty;
                ActivePhone.UserAgent = response.TryGetValue<string>("SIP-Useragent", null) ?? string.Empty;
            }
        }

        /// <summary>
        /// Fetches every current channel, collecting replies up to StatusComplete, so that calls
        /// already in progress at login are tracked.
        /// </summary>
        private async Task GetInitialStatusAsync()
        {

            AMIMessage m = new AMIMessage
            {
                {"Action", "Status"}
            };

            IEnumerable<AMIMessage> response = await QueryActionMessageAsync(m, msg => msg.TryGetValue<string>("Event", null) == "StatusComplete");

            AddCallsFromStatus(response);

        }

        /// <summary>
        /// Fetches the mailbox counts for the active phone's extension. The counters are updated
        /// only on a Success reply whose Mailbox echoes that extension, and each missing count
        /// keeps its current value.
        /// </summary>
        public async Task GetMailBoxCountsAsync()
        {
            AMIMessage m = new AMIMessage
            {
                {"Action", "MailboxCount"},
                {"Mailbox", ActivePhone?.Extension ?? string.Empty }
            };
            AMIMessage response = await QueryActionMessageAsync(m);
            if (response.TryGetValue<string>("Response", null) == "Success")
            {
                if (response.TryGetValue<string>("Mailbox", null) == ActivePhone?.Extension && ActivePhone != null)
                {
                    ActivePhone.NewVoiceMails = response.TryGetValue("NewMessages", ActivePhone.NewVoiceMails);
                    ActivePhone.OldVoiceMails = response.TryGetValue("OldMessages", ActivePhone.OldVoiceMails);
                    ActivePhone.UrgVoiceMails = response.TryGetValue("UrgMessages", ActivePhone.UrgVoiceMails);
                }
            }
        }


        /// <summary>
        /// Builds call objects for this phone's channels from a Status snapshot and skips any
        /// UniqueId already tracked. The whole batch is materialised first because bridged partners
        /// are looked up within the same snapshot.
        /// </summary>
        private void AddCallsFromStatus(IEnumerable<AMIMessage> statusMessages)
        {
            var amiMessages = statusMessages.ToList();

            foreach (var message in amiMessages)
            {
                if (!IsMyChannel(message))
                {
                    continue;
                }

                // A channel running the ConfBridge application becomes a ConferenceCall. Its room
                // comes from DNID, or from EffectiveConnectedLineNum when DNID is blank.
                var isConference = message.TryGetValue<string>("Application", null) == "ConfBridge";

                var uId = message.TryGetValue<string>("Uniqueid", null);
                IAsteriskCall asteriskCall = FindCall(uId);
                if (asteriskCall == null)
                {
                    if (isConference)
                    {
                        asteriskCall = new ConferenceCall(this)
                        {
                            RoomNumber = string.IsNullOrWhiteSpace(message.TryGetValue<string>("DNID", null))
                                ? message.TryGetValue<string>("EffectiveConnectedLineNum", null)
                                : message.TryGetValue<string>("DNID", null)
                        };
                    }
                    else
                    {
                        // For a plain call, the number is ConnectedLineNum if valid, else DNID if
                        // valid, else an empty string.
                        var connectedLineNum = message.TryGetValue<string>("ConnectedLineNum", null);
                        asteriskCall = new Call(this)
                        {
                            CallerIdName = ValidateCallerIdName("", message.TryGetValue<string>("ConnectedLineName", null)),
                            CallerIdNum = IsValidCallerIdNumber(connectedLineNum) ? connectedLineNum : IsValidCallerIdNumber(message.TryGetValue<string>("DNID", null)) ? message.TryGetValue<string>("DNID", null) : ""
                        };
                    }

                    asteriskCall.UniqueId = uId;
                    asteriskCall.Channel = message.TryGetValue<string>("Channel", null);
                    var seconds = message.TryGetValue("Seconds", 0);
                    // BeginTime is back-dated by the channel's age. Seconds 90 puts the start 90
                    // seconds before now, and a missing value gives now.
                    asteriskCall.BeginTime = DateTime.Now.Subtract(new TimeSpan(0, 0, seconds));
                    var channelState = message.TryGetValue("ChannelState", -1);
                    // ChannelState defaults to -1, so a missing, zero or unlisted state all fall
                    // back to Up.
                    asteriskCall.State = channelState > 0 && CallStates.StatesById.ContainsKey(channelState) ? CallStates.StatesById[channelState] : CallStates.Up;

                    if (asteriskCall is Call call)
                    {
                        var linkedId = message.TryGetValue<string>("Linkedid", null);
                        // A channel whose Linkedid differs from its own id was linked from another
                        // channel. That other channel is its partner and is looked up in the same
                        // snapshot by Uniqueid; a partner missing from the snapshot leaves
                        // BridgedChannel empty.
                        if (uId != linkedId)
                        {
                            call.BridgedUniqueId = linkedId;
                            var bridgedMessage = amiMessages.FirstOrDefault(o => o.ContainsKey("Uniqueid") && o["Uniqueid"] == call.BridgedUniqueId);
                            call.BridgedChannel = bridgedMessage?.TryGetValue<string>("Channel", null) ?? string.Empty;
                        }
                        else if (uId == linkedId)
                        {
                            // A channel that is itself the link origin looks instead for another
                            // channel whose Linkedid points back at it, and takes that channel's
                            // name and id.
                            var bridgedMessage = amiMessages.FirstOrDefault(o => o.ContainsKey("Linkedid") && o["Linkedid"] == message["Uniqueid"]);
                            call.BridgedChannel = bridgedMessage?.TryGetValue<string>("Channel", null) ?? string.Empty;
                            call.BridgedUniqueId = bridgedMessage?.TryGetValue<string>("Uniqueid", null) ?? string.Empty;
                        }
                    }
                    if (asteriskCall is ConferenceCall conferenceCall)
                    {
                        // Participant loading starts before AddActiveCall runs and continues in
                        // the background, because PopulateConferenceAsync is async void.
                        PopulateConferenceAsync(conferenceCall);
                    }

                    AddActiveCall(asteriskCall);
                }
            }
        }

        /// <summary>
        /// Lists a conference's participants with ConfbridgeList and merges them into the shared
        /// participant registry and the conference. Existing participants are reused, new ones are
        /// created and registered, and every participant's admin, mute and talking flags are
        /// refreshed from the list.
        /// </summary>
        private async void PopulateConferenceAsync(IConferenceCall conference)
        {
            AMIMessage m = new AMIMessage
            {
                {"Action", "ConfbridgeList"},
                {"Conference", conference.RoomNumber ?? string.Empty}
            };
            // Only list entries carrying a Channel field are participants; the reply header and
            // the ConfbridgeListComplete event are filtered out.
            IEnumerable<AMIMessage> response = (await QueryActionMessageAsync(m, msg => msg.ContainsKey("Event") && msg["Event"] == "ConfbridgeListComplete")).Where(confListEntryEvent => confListEntryEvent.ContainsKey("Channel"));
            foreach (var participant in response)
            {
                IConferenceCaller participantCaller = FindConferenceCaller(participant.TryGetValue<string>("Uniqueid", null));
                if (participantCaller == null)
                {
                    var answeredTime = participant.TryGetValue("AnsweredTime", 0);
                    var exten = participant.TryGetValue<string>("Exten", null);
                    var callerIdNum = participant.TryGetValue<string>("CallerIDNum", null);
                    var uId = participant.TryGetValue<string>("Uniqueid", null);

                    participantCaller = new ConferenceCaller(this)
                    {
                        UniqueId = uId,
                        Channel = participant.TryGetValue<string>("Channel", null),
                        CallerIdNum = IsValidCallerIdNumber(callerIdNum) ? callerIdNum : exten,
                        State = CallStates.Up,
                        BeginTime = DateTime.Now.Subtract(new TimeSpan(0, 0, answeredTime))
                    };
                    participantCaller.CallerIdName = ValidateCallerIdName("", participant.TryGetValue<string>("CallerIDName", null));
                    if (uId != null)
                    {
                        // The Add is reached only when FindConferenceCaller returned null for this
                        // id, so the key is not yet present at that point.
                        _conferenceParticipantsByUniqueId.Add(uId, participantCaller);
                    }
                }
                // This phone's own entry is always relabelled "My Phone" with the active
                // extension, overriding whatever caller ID the list reported.
                if (IsMyChannel(participant))
                {
                    participantCaller.CallerIdName = "My Phone";
                    participantCaller.CallerIdNum = ActivePhone?.Extension ?? "";
                    participantCaller.IsMyPhone = true;
                }

                conference.AddParticipant(participantCaller);

                participantCaller.IsAdmin = participant?.TryGetValue<string>("Admin", null) == "Yes";
                participantCaller.IsMuted = participant?.TryGetValue<string>("Muted", null) == "Yes";
                participantCaller.IsTalking = participant?.TryGetValue<string>("Talking", null) == "Yes";

                // YouAreAdmin can only be switched on here, from this phone's own entry, and is
                // never cleared by this method.
                if (participant != null && IsMyChannel(participant) && !conference.YouAreAdmin)
                {
                    conference.YouAreAdmin = participant.TryGetValue<string>("Admin", null) == "Yes";
                }
            }
        }


        #endregion

        #region AMI Actions
        /// <summary>
        /// Marks a leaving participant Down and detaches it from every conference that lists it.
        /// The registry entry is dropped only when the participant's ConferenceCalls count is at
        /// most one, so a caller still present in another conference stays registered.
        /// </summary>
        public override void ConfbridgeLeave(AMIMessage message)
        {
            var uId = message.TryGetValue<string>("Uniqueid", null);

            var conferenceCaller = FindConferenceCaller(uId);
            if (conferenceCaller != null)
            {
                conferenceCaller.EndTime = DateTime.Now;
                conferenceCaller.State = CallStates.Down;
                foreach (var conferenceCall in ConferenceCalls)
                {
                    var participant = conferenceCall.Participants.FirstOrDefault(o => o.UniqueId == uId);
                    if (participant != null)
                    {
                        conferenceCall.RemoveParticipant(conferenceCaller);
                        if (participant.UniqueId != null && participant.ConferenceCalls.Count <= 1 && _conferenceParticipantsByUniqueId.Contains(participant.UniqueId))
                            _conferenceParticipantsByUniqueId.Remove(participant.UniqueId);
                    }
                }
            }
        }

        /// <summary>
        /// Mutes everyone in the conference except the person marked as Conference Admin
        /// </summary>
        /// <param name="confRoom">The conferenece room number</param>
        public async Task MuteAllConferenceUser(string confRoom)
        {
            // The Channel value "all" asks ConfBridge to act on every user in the room rather than
            // one channel.
            AMIMessage m = new AMIMessage
            {
                {"Action", "ConfbridgeMute"},
                {"Conference", confRoom},
                {"Channel", "all"}
            };
            await SendMessageAsync(m);
        }

        /// <summary>
        /// Unmutes everyone in the conference
        /// </summary>
        /// <param name="confRoom">The conferenece room number</param>
        public async Task UnmuteAllConferenceUser(string confRoom)
        {
            // Same "all" channel form as MuteAllConferenceUser, with ConfbridgeUnmute.
            AMIMessage m = new AMIMessage
            {
                {"Action", "ConfbridgeUnmute"},
                {"Conference", confRoom},
                {"Channel", "all"}
            };
            await SendMessageAsync(m);
        }

        /// <summary>
        /// Sends mute command to asterisk
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="confRoom"></param>
        public async Task MuteConferenceUser(string channel, string confRoom)
        {
            // Mutes a single channel in the given room.
            AMIMessage m = new AMIMessage
            {
                {"Action", "ConfbridgeMute"},
                {"Conference", confRoom},
                {"Channel", channel}
            };
            await SendMessageAsync(m);
        }

        /// <summary>
        /// Sends unmute command to asterisk
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="confRoom"></param>
        public async Task UnmuteConferenceUser(string channel, string confRoom)
        {
            // Unmutes a single channel in the given room.
            AMIMessage m = new AMIMessage
            {
                {"Action", "ConfbridgeUnmute"},
                {"Conference", confRoom},
                {"Channel", channel}
            };
            await SendMessageAsync(m);
        }


        /// <summary>
        /// Kicks user from conference room.
        /// </summary>
        /// <param name="conferenceCaller"></param>
        public async Task KickAsync(IConferenceCaller conferenceCaller)
        {
            // Kicks only from a conference where this phone is admin, using the first such room
            // among the caller's conferences. Nothing is sent when there is none, and a null
            // channel becomes "all".
            var roomNumber = conferenceCaller.ConferenceCalls.FirstOrDefault(o => o.YouAreAdmin)?.RoomNumber;
            if (roomNumber != null)
            {
                AMIMessage m = new AMIMessage
                {
                    {"Action", "ConfbridgeKick"},
                    {"Channel", conferenceCaller.Channel ?? "all"},
                    {"Conference", roomNumber}
                };
                await SendMessageAsync(m);
            }
        }


        /// <summary>
        /// Perform an attended transfer, and if the target answers:
        /// The call is transferred to the person you are speaking with in the end.
        /// </summary>
        /// <param name="call">The call you want to transfer.</param>
        /// <param name="extension">The phone number or extension to transfer to.</param>
        /// <param name="context">The context to transfer.</param>
        public async Task AttendedTransferAsync(ICall call, string extension, string context = "from-internal")
        {
            // The extension argument must not be null, since its Length is read directly. The same
            // 10-character prefix rule as CallWithPrimaryPhoneAsync applies.
            if (extension.Length >= 10)
            {
                extension = ActiveServer?.Prefix + extension;
            }

            // Atxfer acts on the given call's own channel, in the context "from-internal" unless
            // another is given.
            AMIMessage m = new AMIMessage
            {
                {"Action", "Atxfer"},
                {"Channel", call.Channel ?? string.Empty},
                {"Exten", extension},
                {"Context", context},
                {"Priority", "1"}
            };
            await SendMessageAsync(m);
        }

        /// <summary>
        /// Blind transfer, we send the other channel to the new target and we end the current session.
        /// </summary>
        /// <param name="call">The call you wish to transfer</param>
        /// <param name="extension">The extension you are transferring to.</param>
        /// <param name="context">The context to transfer to.</param>
        public async Task BlindTransferAsync(ICall call, string extension, string context = "acm-do-not-autoanswer")
        {
            // Same null requirement and prefix rule as AttendedTransferAsync.
            if (extension.Length >= 10)
            {
                extension = ActiveServer?.Prefix + extension;
            }

            // For a conference participant, the participant's own channel is redirected. For any
            // other call, the far end, its bridged channel, is redirected, leaving this phone's
            // leg behind. A null channel sends nothing.
            string channel = call is ConferenceCaller ? call.Channel : call.BridgedChannel;
            if (channel != null)
            {
                AMIMessage m = new AMIMessage
                {
                    {"Action", "Redirect"},
                    {"Channel", channel},
                    {"Exten", extension},
                    {"Context", context},
                    {"Priority", "1"}
                };
                await SendMessageAsync(m);
            }
        }


        /// <summary>
        /// Hangup any call.
        /// </summary>
        /// <param name="call"></param>
        public async Task HangupAsync(IAsteriskCall call)
        {
            // Asks Asterisk to hang up the call's channel with cause 16. The local call object is
            // cleaned up later, when the Hangup event arrives in HangUp.
            AMIMessage m = new AMIMessage
            {
                {"Action", "Hangup"},
                {"Channel", call.Channel ?? string.Empty},
                {"Cause", "16"}
            };
            await SendMessageAsync(m);
        }
        /// <summary>
        /// Ignores a call by hanging up the channel and marking the call as ignored.
        /// </summary>
        /// <param name="call">The call to ignore.</param>
        public async Task IgnoreCallAsync(IAsteriskCall call)
        {
            // Sends the same Hangup as HangupAsync, then sets CallIgnored after the send
            // completes.
            AMIMessage m = new AMIMessage
            {
                {"Action", "Hangup"},
                {"Channel", call.Channel ?? string.Empty},
                {"Cause", "16"}
            };
            await SendMessageAsync(m);

            call.CallIgnored = true;
        }

        /// <summary>
        /// Answers a call by calling the bridged channel.
        /// Automatically picks the appropriate method based on phone type.
        /// </summary>
        /// <param name="call">The call you wish to answer.</param>
        public async Task AnswerCallAsync(ICall call)
        {
            // Picks the answer method from the user agent that GetMyPhoneInfoAsync stored. A
            // vendor match, compared case-insensitively, tries a speaker key press first; every
            // other phone goes straight to the redirect method.
            var userAgent = ActivePhone?.UserAgent;
            if (userAgent?.Contains("yealink", StringComparison.OrdinalIgnoreCase) == true)
            {
                // For Yealink: Send SPEAKER signal first (handsfree answer), then fall
                // back to SIP headers only if nothing worked (standard handset answer).
                await AnswerCallYealinkAsync(call);
                // The 1.5 second pause gives the phone time to answer and NewState time to move
                // the call out of Ringing before the fallback is checked.
                await Task.Delay(1500);
                if (call.State == CallStates.Ringing)
                {
                    await AnswerCallSipHeadersAsync(call);
                }
            }
            else
            {
                await AnswerCallSipHeadersAsync(call);
            }
        }

        /// <summary>
        /// Answers a call by sending a SIP NOTIFY to a Yealink phone to trigger the speakerphone.
        /// </summary>
        /// <param name="call">The call you wish to answer.</param>
        public async Task AnswerCallYealinkAsync(ICall call)
        {
            // Sends a SIP NOTIFY to the active phone's extension asking it to press its SPEAKER
            // key. Nothing is sent when there is no extension, and the call argument is not used
            // in the message.
            if (string.IsNullOrEmpty(ActivePhone?.Extension)) return;
            AMIMessage m = new AMIMessage
            {
                { "Action", "SIPnotify" },
                { "Channel", ActivePhone.Extension },
                { "Variable", "Content-Type=message/sipfrag,Event=ACTION-URI,Content=key=SPEAKER" }
            };
            await SendMessageAsync(m);
        }

        /// <summary>
        /// Answers a call by adding auto answer SIP headers.
        /// </summary>
        /// <param name="call">The call you wish to answer.</param>
        public async Task AnswerCallSipHeadersAsync(ICall call)
        {
            // Redirects the caller's leg, the bridged channel, to this phone's extension in the
            // acm-answer context. Nothing is sent when the call has no bridged channel.
            if (string.IsNullOrEmpty(call.BridgedChannel)) return;
            AMIMessage m = new AMIMessage
            {
                {"Action", "Redirect"},
                {"Channel", call.BridgedChannel},
                {"Exten", ActivePhone?.Extension ?? string.Empty },
                {"Context", "acm-answer"},
                {"Priority", "1"}
            };
            call.CallIgnored = true; // A redirect to ourself re-fires NewChannel. Mark the call ignored so the UI closes and so that the untransferred call-ended won't fire.
            await SendMessageAsync(m);
        }

        /// <summary>
        /// Adds a participant to a conference.
        /// </summary>
        /// <param name="targetCall">The call you wish to bring into the conference.</param>
        /// <param name="roomNumber">The conference room number.</param>
        /// <param name="asAdmin">Determines if the participant is an administrator.</param>
        public async void AddParticipantToConference(ICall targetCall, string roomNumber, bool asAdmin)
        {
            // Nothing is sent when the room is blank or the call has no channel of its own.
            if (string.IsNullOrWhiteSpace(roomNumber) || string.IsNullOrWhiteSpace(targetCall.Channel)) return;

            // The far end, the bridged channel, is moved into the room. asAdmin picks between the
            // admin and the regular participant dialplan contexts.
            AMIMessage m = new AMIMessage
            {
                {"Action", "Redirect"},
                {"Channel", targetCall.BridgedChannel},
                {"Exten", roomNumber },
                {"Context", asAdmin ? "acm-add-admin-to-conf" : "acm-add-part-to-conf"},
                {"Priority", "1"}
            };
            await SendMessageAsync(m);
        }

        #endregion
    }
}
