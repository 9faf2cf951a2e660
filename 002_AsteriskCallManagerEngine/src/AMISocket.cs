/*
 * Keeps one TCP connection to an Asterisk Manager Interface server for a phone's assigned server
 * and turns the byte stream into AMIMessage objects. ConnectAsync opens the socket and then,
 * without waiting, starts a read loop, logs in and queries CoreSettings. Only when both of those
 * succeed is IsAuthenticated set, a Ping heartbeat started and OnAuthenticated raised; a 10-second
 * watchdog disconnects if that never happens. Replies that carry an ActionID go to handlers
 * registered per ActionID, and messages without one go to OnIncomingMessage. Disconnect is the one
 * shared teardown path, reached from read or send errors, failed login, network loss and the
 * watchdog.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using AsteriskCallManagerPluginAPI;
using AsteriskCallManagerPluginAPI.Events;

namespace AsteriskCallManagerEngine
{
    public class AMISocket : ObservableObject, IDisposable, IAMISocket
    {
        private const bool IsLoggingEnabled = false;
        private Phone? _activePhone;
        private AMIServer? _activeServer;
        /// <summary>
        /// Static, so it is shared by every instance, but each key is a fresh object from this
        /// instance's _actionIdKeys, so handlers of different sockets never share a key.
        /// </summary>
        private static readonly EventHandlerList ActionIdHandlerList = new EventHandlerList();
        private Version? _amiVersion;
        private string? _asteriskVersion;
        /// <summary>
        /// A random non-negative int drawn on each ConnectAsync; VerifyAuthenticated compares
        /// against it so a watchdog left over from an earlier connection does nothing.
        /// </summary>
        private double _currentConnectionUniqueId;
        /// <summary>
        /// Maps an ActionID string to its key object in ActionIdHandlerList; the entry is dropped
        /// when the last handler for that ID is removed.
        /// </summary>
        private readonly Dictionary<string, object> _actionIdKeys = new Dictionary<string, object>();
        private bool _isAuthenticated;
        private bool _isConnected;
        private bool _isConnecting;
        private readonly Random _randomGenerator = new Random();

        private TcpClient _tcpClient;
        private Stopwatch? _upTime;
        /// <summary>
        /// Replaced on every ConnectAsync; its token bounds the connect wait and is handed to the
        /// read loop, login, version check and heartbeat.
        /// </summary>
        public CancellationTokenSource ConnectCancellationTokenSource { get; set; } = new CancellationTokenSource();
        /// <summary>
        /// The empty delegates let the events be raised without null checks.
        /// </summary>
        public event OnConnectedEventHandler OnConnected = delegate { };
        public event DisconnectedEventHandler OnDisconnected = delegate { };
        public event OnAuthenticatedEventHandler OnAuthenticated = delegate { };
        public event MessageEventHandler OnIncomingMessage = delegate { };

        public AMISocket()
        {
            // An unconnected client exists from the start, so Disconnect and Dispose can close it
            // before any connect.
            _tcpClient = new TcpClient();
            UpTime = new Stopwatch();
            // Unsubscribed in Dispose; only a loss of availability has an effect.
            NetworkStatus.AvailabilityChanged += NetworkStatusOnAvailabilityChanged;
            OnDisconnected += (s, a) => { };
            OnConnected += (s, a) => { };
            OnAuthenticated += (s, a) => { };
        }

        public AMIServer? ActiveServer
        {
            get => _activeServer;
            set => SetField(ref _activeServer, value);
        }

        public Phone? ActivePhone
        {
            get => _activePhone;
            set => SetField(ref _activePhone, value);
        }

        public bool IsConnected
        {
            get => _isConnected;
            set => SetField(ref _isConnected, value);
        }

        public bool IsConnecting
        {
            get => _isConnecting;
            set => SetField(ref _isConnecting, value);
        }

        public bool IsAuthenticated
        {
            get => _isAuthenticated;
            private set => SetField(ref _isAuthenticated, value);
        }

        public Stopwatch? UpTime
        {
            get => _upTime;
            set => SetField(ref _upTime, value);
        }

        public string? AsteriskVersion
        {
            get => _asteriskVersion;
            set => SetField(ref _asteriskVersion, value);
        }

        public Version? AMIVersion
        {
            get => _amiVersion;
            set => SetField(ref _amiVersion, value);
        }

        /// <summary>
        /// Picks a format by elapsed time. For example, 125 minutes gives TotalHours 2.08 and
        /// TotalMinutes 125, so the second branch returns "2:05:00", and 12 minutes returns "12:00"
        /// from the "mm:ss" branch.
        /// </summary>
        public string? UpTimeString
        {
            get
            {
                var upTime = UpTime!.Elapsed;
                if (upTime.TotalHours > 10) {
                    return upTime.ToString(@"hh\:mm\:ss");
                }

                if (upTime.TotalHours < 10 && upTime.TotalMinutes > 60) {
                    return upTime.ToString(@"h\:mm\:ss");
                }

                if (upTime.TotalMinutes > 10) {
                    return upTime.ToString(@"mm\:ss");
                }

                if (upTime.TotalMinutes < 10) {
                    return upTime.ToString(@"m\:ss");
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// The task completes once the TCP connect finishes, not after login; subscribe to
        /// OnAuthenticated to learn when the session is usable.
        /// </summary>
        public virtual async Task<Result> ConnectAsync(Phone phone)
        {
            IsConnecting = true;
            // A fresh source per attempt, so a cancellation of an earlier attempt does not affect
            // this one.
            ConnectCancellationTokenSource = new CancellationTokenSource();
            if (phone == null) {
                IsConnecting = false;
                throw new ArgumentNullException(nameof(phone));
            }

            if (phone.Server == null) {
                IsConnecting = false;
                return Result.FromError("No server assigned to this phone");
            }

            if (string.IsNullOrWhiteSpace(phone.Server?.Host)) {
                IsConnecting = false;
                return Result.FromError("No server host assigned to this phone");
            }

            ActivePhone = phone;
            ActiveServer = phone.Server;

            // Checked on the old client before it is replaced, so a live connection is refused
            // rather than dropped.
            if (_tcpClient.Connected) {
                IsConnecting = false;
                ActiveServer!.LastConnectionError = "Cannot connect, already connected";
                return Result<string>.FromError("Cannot connect, already connected");
            }

            _tcpClient = new TcpClient {
                ReceiveTimeout = 5000,
                SendTimeout = 20000
            };
            // Next() returns a non-negative int, so the double holds it exactly.
            _currentConnectionUniqueId = _randomGenerator.Next();
            var connectionTask = _tcpClient.ConnectAsync(phone.Server.Host!, phone.Server.Port);

            try {
                await connectionTask.WithCancellation(ConnectCancellationTokenSource.Token);
            } catch (OperationCanceledException) {
                IsConnecting = false;
                // Waits for the abandoned connect to settle either way; the ContinueWith task
                // completes even if the connect faulted, so no exception escapes here.
                await connectionTask.ContinueWith(t => { });
                // A connect that finished after all is closed, so the next attempt can connect.
                _tcpClient.Close();
                return Result.FromSuccess();
            } catch (Exception e) {
                IsConnecting = false;
                var message = string.IsNullOrEmpty(e.Message) ? "Error connecting" : e.Message;
                ActiveServer!.LastConnectionError = message;
                return Result<string>.FromError(message);
            }

            // IsConnected must be true before the watchdog and the read loop start, since the read
            // loop runs only while it holds and the watchdog checks it.
            IsConnecting = false;
            IsConnected = true;
            UpTime?.Reset();
            UpTime?.Start();
            VerifyAuthenticated(_currentConnectionUniqueId);
            ActiveServer!.LastConnectionError = string.Empty;
            OnConnected(this, new OnConnectEventArgs(this));
            // An async void call that is not awaited, so login and the version check run after
            // this method has returned success.
            InitializePostConnectedVerificationsAsync(ConnectCancellationTokenSource.Token);
            return Result.FromSuccess();
        }

        /// <summary>
        /// Reads in 100-byte chunks and splits the text into AMI messages at blank lines; any
        /// partial message is carried over to the next read.
        /// </summary>
        public async void ProcessCommandsAsync(CancellationToken ct)
        {
            var buffer = new byte[100];
            var decoder = Encoding.UTF8.GetDecoder();
            var characters = new char[Encoding.UTF8.GetMaxCharCount(buffer.Length)];
            var disconnectReason = string.Empty;
            // Captures this connection's client so the check after the loop can tell whether
            // ConnectAsync has since replaced it.
            var tcpClient = _tcpClient;
            var networkStream = _tcpClient.GetStream();
            var incomingDataBuffer = new StringBuilder();
            // Exits on a cancelled or failed read, on a zero-byte read, or when IsConnected is
            // found false after a read completes.
            while (IsConnected) {
                int bytesRead;
                try {
                    bytesRead = await networkStream.ReadAsync(buffer, 0, 100, ct);
                } catch (OperationCanceledException) {
                    disconnectReason = "Application shutting down";
                    break;
                } catch (Exception e) {
                    disconnectReason = string.IsNullOrEmpty(e.Message)
                        ? "Error while reading data from the server"
                        : e.Message;
                    break;
                }

                if (bytesRead == 0) {
                    disconnectReason = "Server closed connection";
                    break;
                }

                // The decoder keeps the first bytes of a multi-byte UTF-8 character split across
                // two reads until the rest arrives.
                var dataSegment = new string(characters, 0, decoder.GetChars(buffer, 0, bytesRead, characters, 0));
                incomingDataBuffer.Append(dataSegment);
                var incomingData = incomingDataBuffer.ToString();
                incomingDataBuffer.Clear();

                // A message ends at "\r\n\r\n" or "\n\r\n". Whenever "\r\n\r\n" starts at i,
                // "\n\r\n" also starts at i+1, so the earlier index wins and the cut falls at i+4,
                // which equals (i+1)+3.
                while (incomingData.IndexOf("\r\n\r\n", StringComparison.Ordinal) > -1 ||
                       incomingData.IndexOf("\n\r\n", StringComparison.Ordinal) > -1) {
                    var crlfCrlfIndex = incomingData.IndexOf("\r\n\r\n", StringComparison.Ordinal);
                    var lfCrlfIndex = incomingData.IndexOf("\n\r\n", StringComparison.Ordinal);
                    int index;
                    if (crlfCrlfIndex != -1 && lfCrlfIndex != -1) {
                        index = Math.Min(crlfCrlfIndex, lfCrlfIndex);
                    } else {
                        // With one index at -1, Max selects the other one.
                        index = Math.Max(crlfCrlfIndex, lfCrlfIndex);
                    }

                    // The substring includes the terminator: 3 characters for "\n\r\n" and 4 for
                    // "\r\n\r\n".
                    var amiMessage = new AMIMessage(
                        incomingData.Substring(0, index + (lfCrlfIndex == index ? 3 : 4)));

                    // A reply whose ActionID has no registered handler, for example one that
                    // arrives after its query finished, is dropped.
                    if (amiMessage.ActionId == null) {
                        OnIncomingMessage(this, new MessageEventArgs(amiMessage));
                    } else if (_actionIdKeys.ContainsKey(amiMessage.ActionId)) {
                        var key = _actionIdKeys[amiMessage.ActionId];
                        var handler = ActionIdHandlerList[key] as ActionIdEventHandler;
                        handler?.Invoke(this, new MessageEventArgs(amiMessage));
                    }

                    incomingData = incomingData.Remove(0, index + (lfCrlfIndex == index ? 3 : 4));
                }

                // The leftover text, up to an incomplete message, waits in the buffer for the next
                // chunk.
                if (!string.IsNullOrEmpty(incomingData)) {
                    incomingDataBuffer.Append(incomingData);
                }
            }

            // A reader whose connection was already replaced by a new one leaves the new one up.
            if (tcpClient == _tcpClient) Disconnect(disconnectReason);
        }

        /// <summary>
        /// Guarded by IsConnected, so only the first caller resets state, closes the client and
        /// raises OnDisconnected; later calls return at once.
        /// </summary>
        public void Disconnect(string reason, bool userRequestedDisconnect = false)
        {
            if (!IsConnected) {
                return;
            }

            IsConnected = false;
            // Clearing IsAuthenticated ends the heartbeat loop when it next checks its condition.
            IsAuthenticated = false;
            AMIVersion = null;
            AsteriskVersion = null;
            if (ActiveServer != null) ActiveServer.LastConnectionError = reason;
            UpTime?.Stop();
            // Closed even when a read error or network loss has already cleared Connected.
            _tcpClient.Close();

            // Pending queries listen to this event and complete with an Error reply.
            OnDisconnected(this, new OnDisconnectedEventArgs(this, reason, userRequestedDisconnect));
        }

        /// <summary>
        /// Any failure disconnects, including a cancelled write or GetStream throwing on an
        /// unconnected client.
        /// </summary>
        public async Task<Result> SendMessageAsync(AMIMessage message, CancellationToken ct = default)
        {
            try {
                var networkStream = _tcpClient.GetStream();
                var messageBytes = Encoding.UTF8.GetBytes(message.ToString());
                await networkStream.WriteAsync(messageBytes, 0, messageBytes.Length, ct);
            } catch (Exception e) {
                var errorMessage = string.IsNullOrEmpty(e.Message) ? "Error connecting" : e.Message;
                Disconnect(errorMessage);
                return Result.FromError(errorMessage);
            }

            return Result.FromSuccess();
        }

        public async Task<AMIMessage> QueryActionMessageAsync(AMIMessage message)
        {
            return await QueryActionMessageAsync(message, CancellationToken.None);
        }

        public async Task<AMIMessage> QueryActionMessageAsync(AMIMessage message, CancellationToken ct)
        {
            // The predicate accepts the first reply, so this returns that reply, or the synthetic
            // Error reply if the send fails or the connection drops first.
            return (await QueryActionMessageAsync(message, msg => true, ct)).First();
        }

        public async Task<IEnumerable<AMIMessage>> QueryActionMessageAsync(AMIMessage message,
            Func<AMIMessage, bool> isLastMessage)
        {
            return await QueryActionMessageAsync(message, isLastMessage, CancellationToken.None);
        }

        /// <summary>
        /// Stamps a random ActionID from 0 to 99,999,999 onto the caller's message, replacing any
        /// existing one. Each reply with that ID is collected, and the call completes when
        /// isLastMessage returns true for one of them.
        /// </summary>
        public async Task<IEnumerable<AMIMessage>> QueryActionMessageAsync(AMIMessage message,
            Func<AMIMessage, bool> isLastMessage, CancellationToken ct)
        {
            var tcs = new TaskCompletionSource<IEnumerable<AMIMessage>>();
            var messages = new List<AMIMessage>();

            var randomActionId = _randomGenerator.Next(0, 100000000).ToString(CultureInfo.InvariantCulture);

            if (message.ContainsKey("ActionID"))
                message["ActionID"] = randomActionId;
            else
                message.Add("ActionID", randomActionId);

            // Registered before sending, so a reply that comes back quickly is not missed.
            AddActionIdHandler(randomActionId, HandleResponse);

            // Runs from the read loop for each reply with this ActionID; TrySetResult lets
            // whichever of completion or Fail comes first decide the result.
            void HandleResponse(object s, MessageEventArgs a)
            {
                messages.Add(a.Message);
                if (!isLastMessage(a.Message)) return;
                RemoveActionIdHandler(randomActionId, HandleResponse);
                tcs.TrySetResult(messages);
            }

            // A failed send, or a disconnect before the final reply, ends the wait with an Error
            // reply after the messages collected so far, so callers see a failed action.
            void Fail(string reason)
            {
                RemoveActionIdHandler(randomActionId, HandleResponse);
                tcs.TrySetResult(new List<AMIMessage>(messages) { new AMIMessage { { "Response", "Error" }, { "Message", reason } } });
            }

            void HandleDisconnected(object s, OnDisconnectedEventArgs a) => Fail(a.Reason);

            // Subscribed before sending so a disconnect during the send is also observed.
            OnDisconnected += HandleDisconnected;
            var sendResult = await SendMessageAsync(message, ct);
            if (sendResult.HasError) Fail(sendResult.Message);
            // No timeout here: while the connection stays up, this waits for the final reply.
            var replies = await tcs.Task;
            OnDisconnected -= HandleDisconnected;
            return replies;
        }

        /// <summary>
        /// Closes the client without raising OnDisconnected or clearing IsConnected.
        /// </summary>
        public void Dispose()
        {
            NetworkStatus.AvailabilityChanged -= NetworkStatusOnAvailabilityChanged;
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void NetworkStatusOnAvailabilityChanged(object sender,
            NetworkStatusChangedArgs networkStatusChangedArgs)
        {
            if (!networkStatusChangedArgs.IsAvailable) Disconnect("Connection to the internet has been lost.");
        }

        /// <summary>
        /// Sends Ping, waits for its reply, then waits 30 seconds before the next one. The token
        /// only cancels the send and the delay, so a dropped connection ends a pending ping through
        /// its Error reply.
        /// </summary>
        private async void StartHeartbeatAsync(CancellationToken ct)
        {
            while (IsAuthenticated) {
                var actionMessage = new AMIMessage { { "Action", "Ping" } };

                try {
                    await QueryActionMessageAsync(actionMessage, ct);
                    await Task.Delay(TimeSpan.FromSeconds(30), ct);
                } catch (OperationCanceledException) {
                    break;
                }
            }
        }

        /// <summary>
        /// Started right after connect. A different connectionUniqueId means a newer ConnectAsync
        /// has run, so this watchdog belongs to an old connection and returns.
        /// </summary>
        private async void VerifyAuthenticated(double connectionUniqueId)
        {
            await Task.Delay(10000);
            if (!connectionUniqueId.Equals(_currentConnectionUniqueId)) {
                return;
            }

            if (IsConnected && !IsAuthenticated) {
                Disconnect("Server did not respond to login and version commands within the allowed 10 seconds");
            }
        }

        private async void InitializePostConnectedVerificationsAsync(CancellationToken ct)
        {
            // Started first and not awaited, so the loop is already reading when the Login reply
            // arrives.
            ProcessCommandsAsync(ct);

            if (!await LoginAsync(ct)) {
                return;
            }


            if (!await IsValidAMIVersion(ct)) {
                return;
            }

            // Set only after both checks pass; the heartbeat loop needs it to be true, so
            // StartHeartbeatAsync must follow it.
            IsAuthenticated = true;
            StartHeartbeatAsync(ct);
            OnAuthenticated(this, new OnAuthenticatedEventArgs(this));
        }

        /// <summary>
        /// A reply with no Message field, or "Authentication failed", disconnects here. Any other
        /// Message value returns false and leaves the connection up until the watchdog disconnects
        /// it.
        /// </summary>
        private async Task<bool> LoginAsync(CancellationToken ct)
        {
            var loginActionMessage = new AMIMessage {
                { "Action", "Login" },
                { "Username", ActiveServer?.Username ?? string.Empty },
                { "Secret", ActiveServer?.Password ?? string.Empty }
            };
            var loginResultMessage = await QueryActionMessageAsync(loginActionMessage, ct);

            if (!loginResultMessage.ContainsKey("Message")) {
                Disconnect("Unexpected AMI message during login, check AMI version");
                return false;
            }

            switch (loginResultMessage["Message"]) {
                case "Authentication accepted":
                    return true;

                case "Authentication failed":
                    Disconnect("Authentication failed. Check AMI username and password");
                    return false;
            }

            return false;
        }

        /// <summary>
        /// Requires a Success reply that has an AMIversion field. For example, "1.0" is below 1.1
        /// and disconnects, while "2.10.5" passes. A value Version cannot parse leaves AMIVersion
        /// null and passes the check.
        /// </summary>
        private async Task<bool> IsValidAMIVersion(CancellationToken ct)
        {
            var getSettingsMessage = new AMIMessage { { "Action", "CoreSettings" } };
            var getSettingsResponse = await QueryActionMessageAsync(getSettingsMessage, ct);

            if (!getSettingsResponse.ContainsKey("Response") || !getSettingsResponse["Response"].Equals("Success")) {
                Disconnect("This Asterisk AMI version is not supported. AMI version must be at least 1.1, please upgrade Asterisk");
                return false;
            }

            if (!getSettingsResponse.ContainsKey("AMIversion")) {
                Disconnect("This Asterisk AMI version is not supported. AMI version must be at least 1.1, please upgrade Asterisk");
                return false;
            }

            Version.TryParse(getSettingsResponse["AMIversion"], out var version);
            AMIVersion = version;
            if (version is not null && version.CompareTo(Version.Parse("1.1")) < 0) {
                Disconnect("This Asterisk AMI version is not supported. AMI version must be at least 1.1, please upgrade Asterisk");
                return false;
            }

            // AsteriskVersion is optional; when it is absent, the property keeps its current
            // value.
            if (getSettingsResponse.ContainsKey("AsteriskVersion")) {
                AsteriskVersion = getSettingsResponse["AsteriskVersion"];
            }

            return true;
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposing) {
                return;
            }

            _tcpClient.Close();
        }

        /// <summary>
        /// The first registration for an ID creates its key object; further handlers for the same
        /// ID are combined under that key by EventHandlerList.
        /// </summary>
        public void AddActionIdHandler(string actionId, ActionIdEventHandler handler)
        {
            object key;
            if (_actionIdKeys.ContainsKey(actionId)) {
                key = _actionIdKeys[actionId];
            } else {
                _actionIdKeys.Add(actionId, new object());
                key = _actionIdKeys[actionId];
            }

            ActionIdHandlerList.AddHandler(key, handler);
        }

        public void RemoveActionIdHandler(string actionId, ActionIdEventHandler handler)
        {
            if (!_actionIdKeys.ContainsKey(actionId)) {
                return;
            }

            var key = _actionIdKeys[actionId];
            if (ActionIdHandlerList[key] is not ActionIdEventHandler handlerList) {
                return;
            }

            // A single remaining delegate means this removal empties the ID, so its mapping is
            // dropped; the key is already held in a local for RemoveHandler.
            if (handlerList.GetInvocationList().Length == 1) {
                _actionIdKeys.Remove(actionId);
            }

            ActionIdHandlerList.RemoveHandler(key, handler);
        }
    }
}
