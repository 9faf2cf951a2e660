using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AmiServer;
using AsteriskCallManagerEngine;
using AsteriskCallManagerEngine.Settings.Servers;
using AsteriskCallManagerPluginAPI;
using AsteriskCallManagerPluginAPI.Events;
using Xunit;

namespace AsteriskCallManager.Tests
{
    /// <summary>
    /// The engine as the program uses it, against the PBX stand-in on a free loopback port.
    /// </summary>
    public class AmiEngineTests : IDisposable
    {
        /// <summary>
        /// These credentials must match the user and secret that ConnectAsync sends; the
        /// wrong-secret test depends on that match.
        /// </summary>
        private readonly PbxServer _pbx = new PbxServer("admin", "secret");
        private readonly IAMIClient _client = new Asterisk18Client();

        public AmiEngineTests()
        {
            _pbx.Start(0);
        }

        /// <summary>
        /// Runs after every test, including tests that already disconnected the client or stopped
        /// the PBX, so both calls here may be repeats.
        /// </summary>
        public void Dispose()
        {
            _client.Disconnect();
            _pbx.Stop();
        }

        /// <summary>
        /// Polls up to 100 times, 50 ms apart, which is about 5 seconds. It then asserts once more,
        /// so a condition that never holds fails the test instead of hanging it. A condition that
        /// is already true returns with no delay.
        /// </summary>
        private static async Task Until(Func<bool> condition)
        {
            for (var i = 0; i < 100 && !condition(); i++)
                await Task.Delay(50);
            Assert.True(condition());
        }

        /// <summary>
        /// The connect call itself must report no error even with a wrong secret, because a refusal
        /// arrives later through OnDisconnected. Waiting for "authenticated or dropped" lets either
        /// outcome end the wait.
        /// </summary>
        private async Task ConnectAsync(string secret = "secret")
        {
            var server = new AMIServer("PBX", "127.0.0.1", _pbx.Port, "admin", secret, DefaultFeatureCodes.Codes);
            Assert.False((await _client.ConnectAsync(new Phone { Name = "Desk", Extension = "101", Server = server })).HasError);
            await Until(() => _client.IsAuthenticated || !_client.IsConnected);
            // Lets the look-ups that follow the login (phone, calls, mailbox, queues) finish.
            await Task.Delay(300);
        }

        /// <summary>
        /// Single throws when no call, or more than one call, has this number, so tests call it
        /// only after Until has shown the call exists.
        /// </summary>
        private ICall Call(string number) => _client.Calls.Single(c => c.CallerIdNum == number);

        [Fact]
        public async Task LogsInAndAWrongSecretIsRefused()
        {
            await ConnectAsync();
            Assert.True(_client.IsAuthenticated);
            Assert.NotNull(_client.AMIVersion);
            _client.Disconnect();

            // The handler is attached after the first, requested disconnect, so `refused` holds
            // only the refusal of the second login.
            OnDisconnectedEventArgs refused = null;
            _client.OnDisconnected += (s, e) => refused = e;
            await ConnectAsync("wrong");
            Assert.False(_client.IsAuthenticated);
            Assert.Contains("Authentication failed", refused.Reason);
            Assert.False(refused.UserRequestedDisconnect);
        }

        [Fact]
        public async Task DialsAndHangsUp()
        {
            await ConnectAsync();
            var added = new List<IAsteriskCall>();
            var removed = new List<IAsteriskCall>();
            _client.OnCallAdded += (s, e) => added.Add(e.Call);
            _client.OnCallRemoved += (s, e) => removed.Add(e.Call);

            // The number is dialled with punctuation but is expected below as 2125550100. The call
            // keeps only the digits, and the same object is reported once through OnCallAdded.
            Assert.True(await _client.CallWithPrimaryPhoneAsync("(212) 555-0100"));
            await Until(() => _client.ActiveCalls.OfType<ICall>().Any(c => c.CallerIdNum == "2125550100" && c.State == CallStates.Up));
            var call = Call("2125550100");
            Assert.Same(call, added.Single());

            // The hangup task is not awaited; the test waits for ActiveCalls to empty instead. The
            // removed call is the same object, now Down.
            call.HangupAsync();
            await Until(() => _client.ActiveCalls.Count == 0);
            Assert.Same(call, removed.Single());
            Assert.Equal(CallStates.Down, call.State);
        }

        [Fact]
        public async Task IncomingCallsAreAnsweredOrSentToVoicemail()
        {
            await ConnectAsync();
            _pbx.IncomingCall("101", "2125551234", "Alice");
            await Until(() => _client.Calls.Any(c => c.CallerIdNum == "2125551234" && c.State == CallStates.Ringing));
            var ringing = Call("2125551234");
            Assert.Equal("Alice", ringing.CallerIdName);

            ringing.AnswerAsync();
            // The answered call comes back as a new channel whose caller ID follows its creation.
            await Until(() => _client.Calls.Count == 1 && _client.Calls.Any(c => c.CallerIdNum == "2125551234" && c.State == CallStates.Up));

            _pbx.IncomingCall("101", "2125559876", "Bob");
            await Until(() => _client.Calls.Any(c => c.CallerIdNum == "2125559876"));
            var second = Call("2125559876");
            // Ignoring the second call removes it from ActiveCalls and sets CallIgnored; the
            // first, answered call is left as it is.
            second.IgnoreCallAsync();
            await Until(() => !_client.ActiveCalls.Contains(second));
            Assert.True(second.CallIgnored);
        }

        [Fact]
        public async Task BlindAndAttendedTransfers()
        {
            await ConnectAsync();
            await _client.CallWithPrimaryPhoneAsync("2125550100");
            await Until(() => _client.Calls.Any(c => c.CallerIdNum == "2125550100" && c.State == CallStates.Up));
            // A blind transfer to 102 takes the call off this phone, so ActiveCalls empties
            // without a hangup.
            Call("2125550100").BlindTransferAsync("102");
            await Until(() => _client.ActiveCalls.Count == 0);

            await _client.CallWithPrimaryPhoneAsync("2125550100");
            await Until(() => _client.Calls.Any(c => c.CallerIdNum == "2125550100" && c.State == CallStates.Up));
            var call = Call("2125550100");
            // After the attended transfer the same call object carries the target's number
            // 2125550199, and it still has to be hung up to end.
            call.AttendedTransferAsync("2125550199");
            await Until(() => call.CallerIdNum == "2125550199");
            call.HangupAsync();
            await Until(() => _client.ActiveCalls.Count == 0);
        }

        [Fact]
        public async Task MergedCallsFormAConferenceWhoseParticipantsAreMutedAndKicked()
        {
            await ConnectAsync();
            await _client.CallWithPrimaryPhoneAsync("2125550100");
            await _client.CallWithPrimaryPhoneAsync("2125550200");
            await Until(() => _client.Calls.Count(c => c.State == CallStates.Up) == 2);

            await _client.CreateDynamicConference(Call("2125550100"), Call("2125550200"));
            // Three participants are the two dialled parties plus this phone's own channel. The ?.
            // keeps the condition false while no conference exists yet.
            await Until(() => _client.ConferenceCalls.SingleOrDefault()?.Participants.Count == 3);
            var conference = _client.ConferenceCalls.Single();
            Assert.True(conference.YouAreAdmin);
            // Picks a participant whose channel is not this client's, so the mute and kick calls
            // act on a dialled party.
            var alice = conference.Participants.First(p => !_client.IsMyChannel(p.Channel));

            await _client.MuteConferenceUser(alice.Channel, conference.RoomNumber);
            await Until(() => alice.IsMuted);
            await _client.UnmuteConferenceUser(alice.Channel, conference.RoomNumber);
            await Until(() => !alice.IsMuted);
            await _client.MuteAllConferenceUser(conference.RoomNumber);
            // Mute-all is checked only on non-admin participants, while unmute-all expects every
            // participant to be unmuted.
            await Until(() => conference.Participants.Where(p => !p.IsAdmin).All(p => p.IsMuted));
            await _client.UnmuteAllConferenceUser(conference.RoomNumber);
            await Until(() => conference.Participants.All(p => !p.IsMuted));

            alice.KickAsync();
            await Until(() => conference.Participants.Count == 2);
        }

        [Fact]
        public async Task TheCallScreensMergeTwoCallsAndAddAThirdToTheConference()
        {
            await ConnectAsync();
            await _client.CallWithPrimaryPhoneAsync("2125550100");
            await _client.CallWithPrimaryPhoneAsync("2125550200");
            await Until(() => _client.Calls.Count(c => c.State == CallStates.Up) == 2);

            // With the first call selected, the view model offers only the other Up call as a
            // merge target. Executing the command on that call builds the three-party conference.
            var merge = new MergeCallControlViewModel(_client) { SelectedCall = new CallControlViewModel(Call("2125550100")) };
            Assert.Same(Call("2125550200"), Assert.Single(merge.ActiveCalls));
            merge.MergeCallCommand.Execute(merge.ActiveCalls.Single());
            await Until(() => _client.ConferenceCalls.SingleOrDefault()?.Participants.Count == 3);

            await _client.CallWithPrimaryPhoneAsync("2125550300");
            await Until(() => _client.Calls.Any(c => c.CallerIdNum == "2125550300" && c.State == CallStates.Up));
            // The selected call is the conference itself. Adding the third Up call to it raises
            // the participant count from 3 to 4.
            var addParticipant = new AddParticipantCallControlViewModel(_client) { SelectedCall = new CallControlViewModel(_client.ConferenceCalls.Single()) };
            addParticipant.AddToConferenceCommand.Execute(Call("2125550300"));
            await Until(() => _client.ConferenceCalls.Single().Participants.Count == 4);
        }

        [Fact]
        public async Task VoicemailIsCalledAndCounted()
        {
            // The mailbox is filled before connecting, so the counts 2 and 5 come from the
            // look-ups after login. The later change to 1 and 7 must reach the client while it is
            // connected.
            _pbx.SetMailbox("101", 2, 5);
            await ConnectAsync();
            await Until(() => _client.ActivePhone.NewVoiceMails == 2);
            Assert.Equal(5, _client.ActivePhone.OldVoiceMails);

            await _client.CallVoiceMailAsync();
            // The voicemail call shows up with caller ID *97 and is marked as a feature code.
            await Until(() => _client.Calls.Any(c => c.CallerIdNum == "*97" && c.IsFeatureCode));
            _pbx.SetMailbox("101", 1, 7);
            await Until(() => _client.ActivePhone.NewVoiceMails == 1 && _client.ActivePhone.OldVoiceMails == 7);
        }

        [Fact]
        public async Task QueueLoginLogoutPauseAndResume()
        {
            await ConnectAsync();
            // The same call logs in and then logs out: the first call gives one queue membership
            // and the second call removes it.
            await _client.QueueLoginLogout(null, CancellationToken.None);
            await Until(() => _client.QueueMembers.Count == 1);

            Assert.False((await _client.PauseAllMyQueues(CancellationToken.None, "Lunch")).HasError);
            await Until(() => _client.QueueMembers.Single().IsPaused);
            Assert.False((await _client.UnPauseAllMyQueues(CancellationToken.None)).HasError);
            await Until(() => !_client.QueueMembers.Single().IsPaused);

            await _client.QueueLoginLogout(null, CancellationToken.None);
            await Until(() => _client.QueueMembers.Count == 0);
        }

        [Fact]
        public async Task AQueueJoinedFromTheAppIsShownAndResumed()
        {
            await ConnectAsync();
            // Queue 500 is joined from the app and is expected to show up paused until
            // UnPauseMeInQueue resumes it.
            Assert.False((await _client.AddMeToQueue("500", 0, CancellationToken.None)).HasError);
            await Until(() => _client.QueueMembers.SingleOrDefault()?.IsPaused == true);
            Assert.False((await _client.UnPauseMeInQueue("500", CancellationToken.None)).HasError);
            await Until(() => !_client.QueueMembers.Single().IsPaused);
        }

        [Fact]
        public async Task AnotherMemberIsResumedByItsInterface()
        {
            await ConnectAsync();
            // The member is addressed by its interface string. The result is read back through
            // GetMemberQueuesAsync for extension 102, because this client's QueueMembers shows its
            // own phone.
            Assert.False((await _client.AddToQueue("Local/102@from-queue/n", "500", 0, CancellationToken.None)).HasError);
            Assert.False((await _client.UnPauseQueueMember("Local/102@from-queue/n", "500", CancellationToken.None)).HasError);
            Assert.False((await _client.GetMemberQueuesAsync("102", CancellationToken.None)).Value.Single().IsPaused);
        }

        [Fact]
        public async Task AQueryAfterTheServerHasGoneFailsInsteadOfWaiting()
        {
            await ConnectAsync();
            // Once the PBX stops, a pending query must end with an error. Task.WhenAny returns
            // whichever task finishes first, so Assert.Same fails if the 5-second delay wins.
            _pbx.Stop();
            await Until(() => !_client.IsConnected);
            var queues = _client.GetMemberQueuesAsync("101", CancellationToken.None);
            Assert.Same(queues, await Task.WhenAny(queues, Task.Delay(5000)));
            Assert.True((await queues).HasError);
        }
    }
}
