// Stand-in for the Asterisk PBX's Manager Interface (AMI). It speaks the AMI text protocol on
// 127.0.0.1, keeps channels, calls (bridged channel pairs), conference rooms, queues and mailboxes
// in memory, and answers the actions that Asterisk Call Manager's engine sends with the replies and
// events that the engine reads. The program's dialplan contexts (acm-*) are played out in code.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace AmiServer
{
    public class PbxServer
    {
        /// <summary>
        /// The queue that the queue login feature code *45 logs the phone in to and out of.
        /// </summary>
        private const string LoginQueue = "400";

        private class Connection
        {
            public TcpClient Client;
            public NetworkStream Stream;
            public bool LoggedIn;
        }

        private class Channel
        {
            public string Name, Uniqueid, Num, CallerName, Exten, Room;
            public int Seq, State;
            public bool Admin, Muted;
            public Channel Peer;
            // During an attended transfer: the party waiting while this channel consults the target.
            public Channel Held;
            public DateTime Created = DateTime.Now;
            public DateTime Joined;
            public readonly Dictionary<string, string> Vars = new Dictionary<string, string>();
        }

        private class Member
        {
            public string Interface, Name, StateInterface, Penalty;
            public bool Paused;
        }

        private readonly object _lock = new object();
        private readonly string _username;
        private readonly string _secret;
        private readonly List<Connection> _connections = new List<Connection>();
        private readonly List<Channel> _channels = new List<Channel>();
        private readonly Dictionary<string, List<Member>> _queues = new Dictionary<string, List<Member>> { { LoginQueue, new List<Member>() } };
        private readonly Dictionary<string, int[]> _mailboxes = new Dictionary<string, int[]>();
        private TcpListener _listener;
        private int _seq;
        private int _lastRoom = 4200;

        public PbxServer(string username, string secret)
        {
            _username = username;
            _secret = secret;
        }

        public int Port { get; private set; }

        /// <summary>
        /// The SIP-Useragent reported for every peer; one containing "Yealink" makes the engine
        /// answer with SIPnotify.
        /// </summary>
        public string UserAgent { get; set; } = "AmiServer stand-in phone";

        /// <summary>
        /// Listens on 127.0.0.1; port 0 takes any free port, which Port then tells.
        /// </summary>
        public void Start(int port)
        {
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            Task.Run(AcceptLoopAsync);
        }

        public void Stop()
        {
            _listener?.Stop();
            lock (_lock)
            {
                foreach (var connection in _connections) connection.Client.Close();
                _connections.Clear();
            }
        }

        /// <summary>
        /// A call from number (an outside line unless it is a short extension) rings extension ext.
        /// </summary>
        public void IncomingCall(string ext, string number, string name)
        {
            lock (_lock)
            {
                var caller = NewChannel("SIP/" + DeviceName(number), ext, number, name, 4);
                RunExten(caller, "from-pstn", ext);
            }
        }

        public void SetMailbox(string ext, int newMsgs, int oldMsgs)
        {
            lock (_lock)
            {
                _mailboxes[ext] = new[] { newMsgs, oldMsgs };
                Event("MessageWaiting", "Mailbox", ext + "@default", "Waiting", newMsgs > 0 ? "1" : "0",
                    "New", newMsgs.ToString(), "Old", oldMsgs.ToString());
            }
        }

        private async Task AcceptLoopAsync()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = await _listener.AcceptTcpClientAsync();
                }
                catch (Exception)
                {
                    return;
                }

                var connection = new Connection { Client = client, Stream = client.GetStream() };
                lock (_lock)
                {
                    _connections.Add(connection);
                    Send(connection, "Asterisk Call Manager/5.0.0\r\n");
                }
                _ = Task.Run(() => ReadLoop(connection));
            }
        }

        /// <summary>
        /// Reads "Key: Value" lines (CRLF or LF) until a blank line, then handles the request.
        /// </summary>
        private void ReadLoop(Connection connection)
        {
            try
            {
                var reader = new StreamReader(connection.Stream, new UTF8Encoding(false));
                var request = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (line.Length > 0)
                    {
                        var colon = line.IndexOf(':');
                        if (colon > 0) request[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
                        continue;
                    }

                    if (request.Count == 0) continue;
                    lock (_lock) Handle(connection, request);
                    request = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                }
            }
            catch (Exception e)
            {
                if (!(e is IOException || e is ObjectDisposedException)) Console.Error.WriteLine(e);
            }

            lock (_lock) _connections.Remove(connection);
            connection.Client.Close();
        }

        private static void Send(Connection connection, string text)
        {
            var bytes = Encoding.UTF8.GetBytes(text);
            try
            {
                connection.Stream.Write(bytes, 0, bytes.Length);
            }
            catch (Exception)
            {
                // The client has gone; its read loop drops it.
            }
        }

        /// <summary>
        /// Builds a message from key/value pairs; the ActionID, if any, follows the first pair.
        /// </summary>
        private static string Text(string actionId, string[] pairs)
        {
            var sb = new StringBuilder();
            for (var i = 0; i + 1 < pairs.Length; i += 2)
            {
                sb.Append(pairs[i]).Append(": ").Append(pairs[i + 1]).Append("\r\n");
                if (i == 0 && actionId != null) sb.Append("ActionID: ").Append(actionId).Append("\r\n");
            }
            return sb.Append("\r\n").ToString();
        }

        /// <summary>
        /// A response or a list event: carries the request's ActionID and goes to that connection only.
        /// </summary>
        private static void Reply(Connection connection, Dictionary<string, string> request, params string[] pairs)
            => Send(connection, Text(Get(request, "ActionID"), pairs));

        /// <summary>
        /// An event: no ActionID, sent to every logged-in connection.
        /// </summary>
        private void Event(string name, params string[] pairs)
        {
            var text = Text(null, new[] { "Event", name }.Concat(pairs).ToArray());
            // Every logged-in connection gets every event here, whereas Asterisk filters events by
            // the manager user's read permissions and by the Events header sent at Login, which is
            // ignored here.
            foreach (var connection in _connections.Where(c => c.LoggedIn)) Send(connection, text);
        }

        private static string Get(Dictionary<string, string> request, string key)
            => request.TryGetValue(key, out var value) ? value : null;

        private void Handle(Connection connection, Dictionary<string, string> request)
        {
            var action = (Get(request, "Action") ?? string.Empty).ToLowerInvariant();
            if (action == "login")
            {
                connection.LoggedIn = Get(request, "Username") == _username && Get(request, "Secret") == _secret;
                if (connection.LoggedIn) Reply(connection, request, "Response", "Success", "Message", "Authentication accepted");
                else Reply(connection, request, "Response", "Error", "Message", "Authentication failed");
                return;
            }

            if (!connection.LoggedIn)
            {
                Reply(connection, request, "Response", "Error", "Message", "Permission denied");
                return;
            }

            switch (action)
            {
                case "ping":
                    Reply(connection, request, "Response", "Success", "Ping", "Pong",
                        "Timestamp", DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString());
                    break;
                case "coresettings":
                    // Both versions are fixed and only these two settings are returned; Asterisk
                    // reports its own versions along with further settings.
                    Reply(connection, request, "Response", "Success", "AMIversion", "5.0.0", "AsteriskVersion", "16.0.0");
                    break;
                case "sipshowpeer":
                    var peer = Get(request, "Peer");
                    // Any non-empty peer name is found here, with a fixed context and status;
                    // Asterisk answers with an error for a peer it does not know.
                    if (string.IsNullOrEmpty(peer)) Reply(connection, request, "Response", "Error", "Message", "Peer not found");
                    else Reply(connection, request, "Response", "Success", "Channeltype", "SIP", "ObjectName", peer,
                        "Context", "from-internal", "SIP-Useragent", UserAgent, "Status", "OK");
                    break;
                case "status":
                    Status(connection, request);
                    break;
                case "mailboxcount":
                    var mailbox = Get(request, "Mailbox") ?? string.Empty;
                    // UrgMessages is always 0 here, unlike Asterisk, which counts urgent messages.
                    var counts = _mailboxes.TryGetValue(mailbox.Split('@')[0], out var c) ? c : new[] { 0, 0 };
                    Reply(connection, request, "Response", "Success", "Message", "Mailbox Message Count", "Mailbox", mailbox,
                        "UrgMessages", "0", "NewMessages", counts[0].ToString(), "OldMessages", counts[1].ToString());
                    break;
                case "getvar":
                    // Without a Channel header this replies No such channel, whereas Asterisk
                    // reads a global variable instead.
                    var channel = Find(Get(request, "Channel"));
                    if (channel == null)
                    {
                        Reply(connection, request, "Response", "Error", "Message", "No such channel");
                        break;
                    }
                    var variable = Get(request, "Variable") ?? string.Empty;
                    Reply(connection, request, "Response", "Success", "Variable", variable,
                        "Value", channel.Vars.TryGetValue(variable, out var value) ? value : string.Empty);
                    break;
                case "originate":
                    Originate(connection, request);
                    break;
                case "hangup":
                    var hungUp = Find(Get(request, "Channel"));
                    if (hungUp != null) HangupCall(hungUp);
                    Done(connection, request, hungUp != null, "Channel Hungup", "No such channel");
                    break;
                case "redirect":
                    Redirect(connection, request);
                    break;
                case "atxfer":
                    Atxfer(connection, request);
                    break;
                case "sipnotify":
                    // The SPEAKER key of a Yealink phone picks up its ringing call.
                    var ringing = _channels.FirstOrDefault(o => o.State == 5 && o.Name.StartsWith("SIP/" + Get(request, "Channel") + "-"));
                    if (ringing != null && (Get(request, "Variable") ?? string.Empty).Contains("key=SPEAKER")) Answer(ringing);
                    Reply(connection, request, "Response", "Success", "Message", "Notify Sent");
                    break;
                case "confbridgelist":
                    ConfbridgeList(connection, request);
                    break;
                case "confbridgemute":
                case "confbridgeunmute":
                    ConfbridgeMute(connection, request, action == "confbridgemute");
                    break;
                case "confbridgekick":
                    var kicked = RoomMembers(request, false);
                    kicked?.ForEach(End);
                    Done(connection, request, kicked != null, "User kicked", "No Conference or Channel by that name found.");
                    break;
                case "queueadd":
                    QueueAdd(connection, request);
                    break;
                case "queueremove":
                    QueueRemove(connection, request);
                    break;
                case "queuepause":
                    QueuePause(connection, request);
                    break;
                case "queuestatus":
                    QueueStatus(connection, request);
                    break;
                default:
                    // Logoff also lands here; Asterisk answers Logoff with Goodbye and closes the
                    // connection.
                    Reply(connection, request, "Response", "Error", "Message", "Invalid/unknown command");
                    break;
            }
        }

        private static void Done(Connection connection, Dictionary<string, string> request, bool ok, string success, string error)
            => Reply(connection, request, "Response", ok ? "Success" : "Error", "Message", ok ? success : error);

        private void Status(Connection connection, Dictionary<string, string> request)
        {
            Reply(connection, request, "Response", "Success", "EventList", "start", "Message", "Channel status will follow");
            foreach (var c in _channels)
            {
                // Both legs of a call carry the Uniqueid of the older leg as Linkedid.
                var linkedId = c.Peer != null && c.Peer.Seq < c.Seq ? c.Peer.Uniqueid : c.Uniqueid;
                Reply(connection, request, "Event", "Status", "Channel", c.Name, "ChannelState", c.State.ToString(),
                    "CallerIDNum", c.Num, "CallerIDName", Or(c.CallerName),
                    "ConnectedLineNum", Or(c.Peer?.Num), "ConnectedLineName", Or(c.Peer?.CallerName),
                    "EffectiveConnectedLineNum", Or(c.Peer?.Num), "Exten", c.Exten, "DNID", c.Room ?? c.Exten,
                    "Application", c.Room != null ? "ConfBridge" : "Dial", "Seconds", Seconds(c.Created),
                    "Uniqueid", c.Uniqueid, "Linkedid", linkedId);
            }
            Reply(connection, request, "Event", "StatusComplete", "EventList", "Complete", "ListItems", _channels.Count.ToString());
        }

        /// <summary>
        /// Rings the phone, which then answers, and runs the extension. The reply follows the answer
        /// (the engine sends no Async), after the far end is dialed.
        /// </summary>
        private void Originate(Connection connection, Dictionary<string, string> request)
        {
            var device = Get(request, "Channel") ?? string.Empty;
            var exten = Get(request, "Exten") ?? string.Empty;
            if (!device.Contains('/') || exten.Length == 0)
            {
                Reply(connection, request, "Response", "Error", "Message", "Originate failed");
                return;
            }

            // CONNECTEDLINE(num) is the number the phone shows for the far end.
            string shown = null;
            // Only CONNECTEDLINE(num) is read; Asterisk sets every listed variable on the new
            // channel.
            foreach (var variable in (Get(request, "Variable") ?? string.Empty).Split(','))
            {
                if (variable.StartsWith("CONNECTEDLINE(num)=")) shown = variable.Substring("CONNECTEDLINE(num)=".Length);
            }

            var phone = NewChannel(device, exten, DeviceOf(device), string.Empty, 0);
            // The phone rings and is answered at once here; on Asterisk it rings until it is
            // picked up or the Timeout passes, and an unanswered originate replies with an error.
            SetState(phone, 5);
            Answer(phone);
            RunExten(phone, Get(request, "Context") ?? "from-internal", exten, shown);
            Reply(connection, request, "Response", "Success", "Message", "Originate successfully queued");
        }

        private void Redirect(Connection connection, Dictionary<string, string> request)
        {
            var channel = Find(Get(request, "Channel"));
            if (channel == null)
            {
                Reply(connection, request, "Response", "Error", "Message", "Channel specified does not exist");
                return;
            }

            var extra = Find(Get(request, "ExtraChannel"));
            Detach(channel, extra);
            if (extra != null) Detach(extra, channel);
            RunExten(channel, Get(request, "Context"), Get(request, "Exten"));
            if (extra != null) RunExten(extra, Get(request, "ExtraContext") ?? Get(request, "Context"), Get(request, "ExtraExten") ?? Get(request, "Exten"));
            Reply(connection, request, "Response", "Success", "Message", "Redirect successful");
        }

        /// <summary>
        /// The far end waits while the channel dials the target; when the channel hangs up the far
        /// end and the target are bridged, when the target hangs up the channel is back with the far end.
        /// </summary>
        private void Atxfer(Connection connection, Dictionary<string, string> request)
        {
            var channel = Find(Get(request, "Channel"));
            if (channel?.Peer == null)
            {
                Reply(connection, request, "Response", "Error", "Message", "Channel specified does not exist or is not bridged");
                return;
            }

            channel.Held = channel.Peer;
            channel.Peer.Peer = null;
            channel.Peer = null;
            RunExten(channel, Get(request, "Context") ?? "from-internal", Get(request, "Exten"));
            Reply(connection, request, "Response", "Success", "Message", "Atxfer successfully queued");
        }

        private void ConfbridgeList(Connection connection, Dictionary<string, string> request)
        {
            var room = Get(request, "Conference");
            // An unknown or empty room still gets a success reply with an empty list here, whereas
            // Asterisk answers with an error.
            var members = _channels.Where(o => o.Room != null && o.Room == room).ToList();
            Reply(connection, request, "Response", "Success", "EventList", "start", "Message", "Confbridge user list will follow");
            foreach (var c in members)
            {
                Reply(connection, request, "Event", "ConfbridgeList", "Conference", room, "Channel", c.Name, "Uniqueid", c.Uniqueid,
                    "CallerIDNum", c.Num, "CallerIDName", Or(c.CallerName), "Exten", c.Exten, "Admin", YesNo(c.Admin),
                    "MarkedUser", "No", "Muted", YesNo(c.Muted), "Talking", "No", "AnsweredTime", Seconds(c.Joined));
            }
            Reply(connection, request, "Event", "ConfbridgeListComplete", "EventList", "Complete", "ListItems", members.Count.ToString());
        }

        private void ConfbridgeMute(Connection connection, Dictionary<string, string> request, bool mute)
        {
            var members = RoomMembers(request, mute);
            foreach (var c in members?.Where(o => o.Muted != mute) ?? Enumerable.Empty<Channel>())
            {
                c.Muted = mute;
                Event(mute ? "ConfbridgeMute" : "ConfbridgeUnmute", "Conference", c.Room, "Channel", c.Name,
                    "Uniqueid", c.Uniqueid, "CallerIDNum", c.Num, "CallerIDName", Or(c.CallerName), "Admin", YesNo(c.Admin));
            }
            Done(connection, request, members != null, mute ? "User muted" : "User unmuted", "No Conference or Channel by that name found.");
        }

        /// <summary>
        /// The members of the request's Conference named by its Channel; "all" means everyone, or
        /// everyone but the admins when allButAdmins; null when the room or channel is not found.
        /// </summary>
        private List<Channel> RoomMembers(Dictionary<string, string> request, bool allButAdmins)
        {
            var room = Get(request, "Conference");
            var who = Get(request, "Channel");
            var inRoom = _channels.Where(o => o.Room != null && o.Room == room).ToList();
            var members = who == "all" ? inRoom.Where(o => !allButAdmins || !o.Admin).ToList() : inRoom.Where(o => o.Name == who).ToList();
            return inRoom.Count == 0 || (who != "all" && members.Count == 0) ? null : members;
        }

        private void QueueAdd(Connection connection, Dictionary<string, string> request)
        {
            var queue = Get(request, "Queue") ?? string.Empty;
            var iface = Get(request, "Interface") ?? string.Empty;
            // A queue that does not exist is created here; Asterisk refuses to add a member to a
            // queue it has not configured.
            if (!_queues.TryGetValue(queue, out var members)) _queues[queue] = members = new List<Member>();
            if (members.Any(o => o.Interface == iface))
            {
                Reply(connection, request, "Response", "Error", "Message", "Unable to add interface: Already there");
                return;
            }

            var member = new Member
            {
                Interface = iface,
                Name = Get(request, "MemberName") ?? iface,
                StateInterface = "SIP/" + DeviceOf(iface),
                Penalty = Get(request, "Penalty") ?? "0",
                Paused = IsTrue(Get(request, "Paused"))
            };
            members.Add(member);
            MemberEvent("QueueMemberAdded", queue, member);
            Reply(connection, request, "Response", "Success", "Message", "Added interface to queue");
        }

        private void QueueRemove(Connection connection, Dictionary<string, string> request)
        {
            var queue = Get(request, "Queue") ?? string.Empty;
            var iface = Get(request, "Interface") ?? string.Empty;
            var member = _queues.TryGetValue(queue, out var members) ? members.FirstOrDefault(o => o.Interface == iface) : null;
            if (member != null)
            {
                members.Remove(member);
                MemberEvent("QueueMemberRemoved", queue, member);
            }
            Done(connection, request, member != null, "Removed interface from queue", "Unable to remove interface: Not there");
        }

        /// <summary>
        /// Pauses or unpauses the interface in the request's Queue, or in all its queues without one.
        /// </summary>
        private void QueuePause(Connection connection, Dictionary<string, string> request)
        {
            var queue = Get(request, "Queue");
            var iface = Get(request, "Interface") ?? string.Empty;
            var paused = IsTrue(Get(request, "Paused"));
            var found = false;
            foreach (var q in _queues.Where(o => queue == null || o.Key == queue))
            {
                foreach (var member in q.Value.Where(o => o.Interface == iface))
                {
                    found = true;
                    member.Paused = paused;
                    MemberEvent("QueueMemberPause", q.Key, member, "PausedReason", Get(request, "Reason") ?? string.Empty);
                }
            }
            Done(connection, request, found, paused ? "Interface paused successfully" : "Interface unpaused successfully", "Interface not found");
        }

        private void QueueStatus(Connection connection, Dictionary<string, string> request)
        {
            var queue = Get(request, "Queue");
            var member = Get(request, "Member");
            var count = 0;
            // Only QueueMember events follow here; Asterisk also sends a QueueParams event for
            // each queue before its members and a QueueEntry event for each waiting caller.
            Reply(connection, request, "Response", "Success", "EventList", "start", "Message", "Queue status will follow");
            foreach (var q in _queues.Where(o => queue == null || o.Key == queue))
            {
                // The Member filter is rewritten to the Local/<ext>@from-queue/n form, so only
                // members stored in that form match; Asterisk compares the filter with each
                // member's name or interface as given.
                foreach (var m in q.Value.Where(o => member == null || o.Interface == QueueInterface(member)))
                {
                    count++;
                    Reply(connection, request, "Event", "QueueMember", "Queue", q.Key, "Name", m.Name, "Location", m.Interface,
                        "StateInterface", m.StateInterface, "Membership", "dynamic", "Penalty", m.Penalty,
                        "CallsTaken", "0", "LastCall", "0", "Status", "1", "Paused", m.Paused ? "1" : "0");
                }
            }
            Reply(connection, request, "Event", "QueueStatusComplete", "EventList", "Complete", "ListItems", count.ToString());
        }

        /// <summary>
        /// Status is fixed at 1 for every member here, whereas Asterisk reports the device state it
        /// tracks.
        /// </summary>
        private void MemberEvent(string name, string queue, Member member, params string[] more)
            => Event(name, new[] { "Queue", queue, "Interface", member.Interface, "MemberName", member.Name,
                "StateInterface", member.StateInterface, "Membership", "dynamic", "Penalty", member.Penalty,
                "Paused", member.Paused ? "1" : "0", "Status", "1" }.Concat(more).ToArray());

        /// <summary>
        /// The dialplan: what a channel does when it enters context at exten.
        /// </summary>
        private void RunExten(Channel c, string context, string exten, string number = null)
        {
            exten ??= string.Empty;
            switch (context)
            {
                case "acm-create-conference":
                    var room = (++_lastRoom).ToString();
                    c.Vars["dest-conf"] = room;
                    Join(c, room, true);
                    return;
                case "acm-wait":
                    return;
                case "acm-add-user-to-conf":
                case "acm-add-part-to-conf":
                    Join(c, exten, false);
                    return;
                case "acm-add-admin-to-conf":
                    Join(c, exten, true);
                    return;
                case "acm-answer":
                    // The phone is dialed again with auto-answer.
                    Answer(Dial(c, exten, number));
                    return;
            }

            if (exten == "*45")
            {
                ToggleQueue(DeviceOf(c.Name));
                End(c);
                return;
            }

            // Other feature codes, such as voicemail *97, keep the channel up until it hangs up.
            if (exten.Length == 0 || exten.StartsWith("*")) return;

            // A phone rings until it is answered; an outside number answers at once.
            var target = Dial(c, exten, number);
            if (DeviceName(exten) == "trunk") Answer(target);
        }

        private void ToggleQueue(string ext)
        {
            var members = _queues[LoginQueue];
            var member = members.FirstOrDefault(o => o.Interface == QueueInterface(ext));
            if (member != null)
            {
                members.Remove(member);
                MemberEvent("QueueMemberRemoved", LoginQueue, member);
                return;
            }

            member = new Member { Interface = QueueInterface(ext), Name = QueueInterface(ext), StateInterface = "SIP/" + ext, Penalty = "0" };
            members.Add(member);
            MemberEvent("QueueMemberAdded", LoginQueue, member);
        }

        private Channel NewChannel(string device, string exten, string num, string callerName, int state)
        {
            var c = new Channel
            {
                Seq = ++_seq,
                Num = num,
                CallerName = callerName,
                Exten = exten,
                State = state
            };
            c.Name = device + "-" + c.Seq.ToString("x8");
            c.Uniqueid = "1700000000." + c.Seq;
            _channels.Add(c);
            Event("Newchannel", "Channel", c.Name, "ChannelState", state.ToString(), "ChannelStateDesc", StateName(state),
                "CallerIDNum", num, "CallerIDName", Or(callerName), "Exten", exten, "Uniqueid", c.Uniqueid);
            return c;
        }

        /// <summary>
        /// The channel dials exten: a new channel that rings, bridged to it.
        /// </summary>
        private Channel Dial(Channel from, string exten, string number)
        {
            var to = NewChannel("SIP/" + DeviceName(exten), exten, number ?? exten, string.Empty, 0);
            Bridge(from, to);
            SetState(to, 5);
            return to;
        }

        private void Bridge(Channel a, Channel b)
        {
            a.Peer = b;
            b.Peer = a;
            Event("DialBegin", "Channel", a.Name, "Uniqueid", a.Uniqueid, "CallerIDNum", a.Num,
                "ConnectedLineNum", b.Num, "ConnectedLineName", Or(b.CallerName),
                "DestChannel", b.Name, "DestUniqueid", b.Uniqueid, "DestCallerIDNum", b.Num, "DialString", b.Exten);
            ConnectedLine(b);
            ConnectedLine(a);
        }

        private void ConnectedLine(Channel c)
            => Event("NewConnectedLine", "Channel", c.Name, "Uniqueid", c.Uniqueid, "CallerIDNum", c.Num,
                "CallerIDName", Or(c.CallerName), "ConnectedLineNum", Or(c.Peer?.Num), "ConnectedLineName", Or(c.Peer?.CallerName));

        private void SetState(Channel c, int state)
        {
            c.State = state;
            Event("Newstate", "Channel", c.Name, "ChannelState", state.ToString(), "ChannelStateDesc", StateName(state),
                "CallerIDNum", c.Num, "Uniqueid", c.Uniqueid);
        }

        /// <summary>
        /// Answers the channel, and its peer if that is not up yet.
        /// </summary>
        private void Answer(Channel c)
        {
            foreach (var x in new[] { c, c.Peer })
            {
                if (x != null && x.State != 6) SetState(x, 6);
            }
        }

        private void Join(Channel c, string room, bool admin)
        {
            if (room.Length == 0) return;
            Answer(c);
            c.Room = room;
            c.Admin = admin;
            c.Muted = false;
            c.Joined = DateTime.Now;
            Event("ConfbridgeJoin", "Conference", room, "Channel", c.Name, "Uniqueid", c.Uniqueid, "CallerIDNum", c.Num,
                "CallerIDName", Or(c.CallerName), "Exten", c.Exten, "Admin", YesNo(admin), "Muted", "No");
        }

        private void Leave(Channel c)
        {
            if (c.Room == null) return;
            Event("ConfbridgeLeave", "Conference", c.Room, "Channel", c.Name, "Uniqueid", c.Uniqueid,
                "CallerIDNum", c.Num, "CallerIDName", Or(c.CallerName));
            c.Room = null;
            c.Admin = false;
            c.Muted = false;
        }

        /// <summary>
        /// Takes a redirected channel out of its room or call; the party it leaves alone hangs up,
        /// unless that is keep (redirected along with it).
        /// </summary>
        private void Detach(Channel c, Channel keep)
        {
            Leave(c);
            var peer = c.Peer;
            c.Peer = null;
            if (peer == null || peer == keep) return;
            peer.Peer = null;
            End(peer);
        }

        /// <summary>
        /// Hangs up a channel and ends its call: the other leg hangs up too, except in an attended
        /// transfer (see Atxfer).
        /// </summary>
        private void HangupCall(Channel c)
        {
            var peer = c.Peer;
            var held = c.Held;
            End(c);
            if (peer == null) return;
            if (held != null)
            {
                Bridge(held, peer);
            }
            else if (peer.Held != null)
            {
                var back = peer.Held;
                peer.Held = null;
                Bridge(peer, back);
            }
            else
            {
                End(peer);
            }
        }

        /// <summary>
        /// Hangs up this one channel.
        /// </summary>
        private void End(Channel c)
        {
            if (!_channels.Remove(c)) return;
            Leave(c);
            if (c.Peer?.Peer == c) c.Peer.Peer = null;
            foreach (var x in _channels.Where(o => o.Held == c)) x.Held = null;
            // Every hangup reports cause 16, Normal Clearing, here, whatever ended the channel;
            // Asterisk reports the actual cause.
            Event("Hangup", "Channel", c.Name, "Uniqueid", c.Uniqueid, "CallerIDNum", c.Num, "CallerIDName", Or(c.CallerName),
                "Cause", "16", "Cause-txt", "Normal Clearing");
        }

        private Channel Find(string name) => name == null ? null : _channels.FirstOrDefault(o => o.Name == name);

        /// <summary>
        /// The device part of a channel or interface: "SIP/101-0000000a" and "Local/101@from-queue/n" give "101".
        /// </summary>
        private static string DeviceOf(string s)
        {
            s ??= string.Empty;
            s = s.Substring(s.IndexOf('/') + 1);
            var end = s.IndexOfAny(new[] { '@', '-' });
            return end >= 0 ? s.Substring(0, end) : s;
        }

        /// <summary>
        /// A short number is an extension with its own phone; anything else goes out on the trunk.
        /// </summary>
        private static string DeviceName(string number)
            => number?.Length is > 0 and < 7 && number.All(char.IsAsciiDigit) ? number : "trunk";

        /// <summary>
        /// The queue login feature code adds members as FreePBX names them: Local/&lt;ext&gt;@from-queue/n.
        /// QueueAdd, QueueRemove and QueuePause keep the Interface as given, as Asterisk does.
        /// </summary>
        private static string QueueInterface(string iface) => "Local/" + DeviceOf(iface) + "@from-queue/n";

        private static bool IsTrue(string s) => s == "1" || "true".Equals(s, StringComparison.OrdinalIgnoreCase) || "yes".Equals(s, StringComparison.OrdinalIgnoreCase);

        private static string YesNo(bool b) => b ? "Yes" : "No";

        private static string Or(string s) => string.IsNullOrEmpty(s) ? "<unknown>" : s;

        private static string Seconds(DateTime since) => ((int)(DateTime.Now - since).TotalSeconds).ToString();

        private static string StateName(int state) => state switch { 0 => "Down", 4 => "Ring", 5 => "Ringing", 6 => "Up", _ => "Unknown" };

    }
}
