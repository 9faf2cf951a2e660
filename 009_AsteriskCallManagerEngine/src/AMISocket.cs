using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using AsteriskCallManagerPluginAPI;
using AsteriskCallManagerPluginAPI.Events;

namespace AsteriskCallManagerEngine
{
  public class AMISocket : ObservableObject, IDisposable, IAMISocket
  {
    #region Properties

    /// <summary>
    /// Caches the reference to the active AMI server
    /// </summary>
    public AMIServer ActiveServer { get; set; }

    /// <summary>
    /// Caches the reference to the active phone
    /// </summary>
    public Phone ActivePhone { get; set; }

    /// <summary>
    /// Connection status property
    /// </summary>
    public bool IsConnected { get; set; } = false;

    /// <summary>
    /// Connecting status property
    /// </summary>
    public bool IsConnecting { get; set; } = false;

    /// <summary>
    /// Authentication status property
    /// </summary>
    public bool IsAuthenticated { get; private set; } = false;

    /// <summary>
    /// Uptime timer
    /// </summary>
    public Stopwatch UpTime { get; set; } = new Stopwatch();

    private IDictionary<string, ActionIdEventHandler> ActionIdHandlers { get; } = new Dictionary<string, ActionIdEventHandler>();

    /// <summary>
    /// Asterisk version information
    /// </summary>
    public string AsteriskVersion { get; set; } = "unknown";

    /// <summary>
    /// Asterisk version returned from the AMI interface
    /// </summary>
    public Version AMIVersion { get; set; } = new Version("2.0");

    /// <summary>
    /// Uptime as a nicely formatted string
    /// </summary>
    public string UpTimeString
    {
      get
      {
        // For 1 day, 2 hours, 3 minutes and 4 seconds this gives "1d 02h 03m 04s".
        return UpTime.Elapsed.ToString(@"d\d\ hh\h\ mm\m\ ss\s");
      }
    }

    /// <summary>
    /// This field manages async calling of the cancellation token.
    /// </summary>
    public CancellationTokenSource ConnectCancellationTokenSource { get; set; }

    #endregion

    #region Constructor

    public AMISocket()
    {
    }

    #endregion

    #region ConnectAsync

    /// <summary>
    /// Asynchronously connects to AMI with easy retry
    /// </summary>
    public virtual async Task<Result> ConnectAsync(Phone phone)
    {
      // Master connect try as the asynchronous counter part of Connect()
      Result result = new Result(true);
      try
      {
        await PerformConnectAsync(phone);
      }
      catch (Exception ex)
      {
        result += LogException(ex);
      }

      // Stored on the phone so the outcome of the last connect is available afterwards.
      phone.LastRegisterResult = result; // Make a buffer, that you know, whether it has been sucessful or not
      return result;
    }
    #endregion

    #region Receive

    /// <summary>
    /// TCP receive loop, including automatic recovery
    /// </summary>
    public async void ProcessCommandsAsync(CancellationToken ct)
    {
      // The byte buffer
      byte[] buffer = new byte[8192];

      // Incoming data must be sent once, so ensure here, that we can handle incoming data in a structured way
      StringBuilder sb = new StringBuilder();

      // Create a stream
      // ReSharper disable once AssignNullToNotNullAttribute
      NetworkStream stream = new NetworkStream(ActivePhone.AMITcpClient.Client);

      // Ends when the remote side closes (zero bytes), the read fails or the token cancels; no
      // exception may leave this async void method, as none of its callers could observe it.
      while (true)
      {
        // Cancel the task if neccessary
        if (ct.IsCancellationRequested)
          return;

        // Retrieve on the incoming byte stream
        int length;
        try
        {
          length = await stream.ReadAsync(buffer, 0, buffer.Length, ct);
        }
        catch (Exception)
        {
          // A disconnect (cancelled token or disposed client) or a broken connection ends the loop
          return;
        }

        // The remote side has closed the connection
        if (length == 0)
          return;

        // Verbosity output
        ActiveServer.ActiveLogger.Log($"read {length} characters from", AsteriskCallManager.Plugin.VerboseLevel.AmiRead, null, ActivePhone.Extension.ExtenNumber, ActivePhone);

        // Append the received bytes to the string builder
        sb.Append(Encoding.UTF8.GetString(buffer, 0, length));

        #region Message

        // A message is build like this:
        // key1: val1\r\n
        // key2:val2\r\n
        // \r\n
        // Take this in mind, while parsing the incomincing message
        string message;
        // One read can hold several messages or only part of one, so every complete message is
        // drained before reading again.
        while ((message = ReadMessage(sb)) != null)
        {
          // Cancel the task if necessary
          if (ct.IsCancellationRequested)
            return;

          // Log the received message
          AsteriskCallManager.Plugin.Log(message, AsteriskCallManager.Plugin.VerboseLevel.AmiReceived, context: ConnectCancellationTokenSource);

          // Event raising variable
          AMIMessage msg = AMIMessage.From(message, ActivePhone);
          // Unparseable messages are logged and skipped, so one bad block does not stop the loop.
          if (msg == null)
          {
            ActiveServer.ActiveLogger.Log($"Invalid message:\n{message}", AsteriskCallManager.Plugin.VerboseLevel.AmiRead, null, ActivePhone.Extension.ExtenNumber, ActivePhone);
            continue;
          }

          // Forward the message to a waiting ActionID callback, if any
          if (msg.TryGetValue("ActionID", out string actionId) && ActionIdHandlers.TryGetValue(actionId, out var handler))
            handler(this, new MessageEventArgs(msg));

          // Every parsed message, including those already passed to an ActionID handler, is also
          // raised as a general event.
          OnIncomingMessage(this, new MessageEventArgs(msg));
        }
        #endregion

      } // End of while(true)...
    }

    #endregion

    #region Incoming message event handling

    public event OnConnectedEventHandler OnConnected;
    public event DisconnectedEventHandler OnDisconnected;
    public event OnAuthenticatedEventHandler OnAuthenticated;
    public event MessageEventHandler OnIncomingMessage;


    /// <summary>
    /// Use this function to add a one-time callback based on a specific ActionID.
    /// The handler is automatically removed after the message was delievered.
    /// </summary>
    /// <param name="actionId"></param>
    /// <param name="handler"></param>
    public void AddActionIdHandler(string actionId, ActionIdEventHandler handler)
    {
      // Assigning by key means a second handler for the same ActionID replaces the first one
      // rather than adding to it.
      ActionIdHandlers[actionId] = handler;
    }

    /// <summary>
    /// Removes the action id callback functionality for the specific Action ID.
    /// </summary>
    /// <param name="actionId"></param>
    /// <param name="handler"></param>
    public void RemoveActionIdHandler(string actionId, ActionIdEventHandler handler)
    {
      // Only the key is used; the handler argument has no effect, so whatever handler is stored
      // under that ActionID is removed.
      ActionIdHandlers.Remove(actionId);
    }

    #endregion

    #region SendAsync

    /// <summary>
    /// Wrapper class for SendTcpRaw
    /// </summary>
    public async Task<Result> SendMessageAsync(AMIMessage message, CancellationToken ct = default)
    {
      return await SendTcpRawAsync(message.ToAMIFormat(), ct);
    }
    #endregion

    #region QueryActionMessageAsync

    /// <summary>
    /// Wrapper class for SendTcpRaw
    /// </summary>
    public async Task<AMIMessage> QueryActionMessageAsync(AMIMessage message)
    {
      return await QueryActionMessageAsync(message, CancellationToken.None);
    }

    /// <summary>
    /// Wrapper class for SendTcpRaw
    /// </summary>
    public async Task<AMIMessage> QueryActionMessageAsync(AMIMessage message, CancellationToken ct)
    {
      // A predicate that always returns true makes the first reply the last one, so this overload
      // yields a single message or null.
      return (await QueryActionMessageAsync(message, (m => true), ct)).FirstOrDefault();
    }

    /// <summary>
    /// Most versatile version to query an AMI message on the AMI socket.
    /// Catches incoming message events while sending an ActionID enhanced 
    /// message.
    /// </summary>
    /// <param name="message">AMI message object</param>
    /// <param name="isLastMessage">Callback checking for last message.</param>
    /// <returns>Enumerable in any case of answers incoming for the ActionID</returns>
    public async Task<IEnumerable<AMIMessage>> QueryActionMessageAsync(AMIMessage message, Func<AMIMessage, bool> isLastMessage)
    {
      return await QueryActionMessageAsync(message, isLastMessage, CancellationToken.None);
    }

    /// <summary>
    /// Most versatile version to query an AMI message on the AMI socket.
    /// Catches incoming message events while sending an ActionID enhanced 
    /// message.
    /// </summary>
    /// <param name="message">AMI message object</param>
    /// <param name="isLastMessage">Callback checking for last message.</param>
    /// <returns>Enumerable in any case of answers incoming for the ActionID</returns>
    public async Task<IEnumerable<AMIMessage>> QueryActionMessageAsync(AMIMessage message, Func<AMIMessage, bool> isLastMessage, CancellationToken ct)
    {
      // First initialize a new task completion source
      var messages = new List<AMIMessage>();
      // The list is filled by the receive loop while this method waits, and is handed out as the
      // result.
      var tcs = new TaskCompletionSource<IEnumerable<AMIMessage>>();

      // Then generate a globally unique action ID
      var randomActionId = $"tsk{Guid.NewGuid()}";

      // Now define an intermediary callback here, to implement a closure.
      void ActionIdEventOccured(object sender, MessageEventArgs e)
      {
        if (e.Message.TryGetValue("ActionID", out string val) && val == randomActionId)
        {
          messages.Add(e.Message);

          // Now check, whether we are allowed to forward it as the last one. The handler stays
          // until then, so every reply of a list action is collected.
          if (isLastMessage(e.Message))
          {
            ActionIdHandlers.Remove(randomActionId);
            // TrySetResult is used because the same closure may still run for a duplicate reply; a
            // second completion would throw with SetResult.
            tcs.TrySetResult(messages);
          }
        }
      }

      // Add in the intermediary callback
      AddActionIdHandler(randomActionId, ActionIdEventOccured);

      // Set the action id property
      message["ActionID"] = randomActionId;

      // A cancelled token ends the wait and drops the callback.
      using (ct.Register(() => { ActionIdHandlers.Remove(randomActionId); tcs.TrySetCanceled(); }))
      {
        // And wait for a seemingly complicated task start to finish, but in fact, the implemented
        // closure performes all the tasks asynchronously in the background. A failed send gets no
        // reply, so the wait ends at once with no messages.
        if (!(await SendMessageAsync(message, ct)).IsOK)
        {
          ActionIdHandlers.Remove(randomActionId);
          tcs.TrySetResult(messages);
        }

        // Completes when a reply with this ActionID arrives and isLastMessage accepts it, when the
        // send failed, or when the token is cancelled.
        return await tcs.Task;
      }
    }
    #endregion

    #region Disconnect
    /// <summary>
    /// Terminates AMI connection (i.e. on app closing)
    /// </summary>
    public void Disconnect(string reason)
    {
      // With no phone there is no connection to close, so nothing is started.
      if (ActivePhone != null)
      {
        // Retrieve cached connection start variables
        var connectionUniqueId = ActivePhone.Extension.Server.UniqueId;

        // Generate an independent thread
        _ = Task.Run(async () =>
        {
          await PerformDisconnectAsync(connectionUniqueId).ConfigureAwait(false);
        });
      }
    }
    #endregion

    #region Dispose

    public void Dispose()
    {
      // Do not change this code. Put cleanup code in Dispose(bool disposing).
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    #endregion

    #region Performers

    private async Task<Result> SendTcpRawAsync(string text, CancellationToken ct)
    {
      // Suppress sending if the socket is not connected but return as exception message is appened and "other" handled
      if (ActivePhone?.AMITcpClient?.Connected != true)
        return Result.FAIL;

      // Try running the send action
      return await Task.Run(() =>
      {
        try
        {
          // Worked with ASCII before, but AMI protocol expects UTF8
          byte[] buffer = Encoding.UTF8.GetBytes(text);

          // Implicit loging, using the Debug trace listeners, with the secret masked
          AsteriskCallManager.Plugin.Log(Regex.Replace(text, @"(?im)^(Secret:)[^\r\n]*", "$1 ******"), AsteriskCallManager.Plugin.VerboseLevel.AmiSend, context: null);
          ActiveServer.ActiveLogger.Log($"written {buffer.Length} characters to", AsteriskCallManager.Plugin.VerboseLevel.AmiSend, null, ActivePhone.Extension.ExtenNumber, ActivePhone);

          // Send it to the other side over a network stream
          NetworkStream stream = ActivePhone.AMITcpClient.GetStream();

          // Retrieve context, if any available
          ct.ThrowIfCancellationRequested();

          // Execute the send command // WriteAsync() not supported by Asterisk
          stream.Write(buffer, 0, buffer.Length);

          // Let the async task note whether this task has been completed successfully and that we want to relay success
          return Result.OK;
        }
        catch (Exception e)
        {
          ActiveServer.ActiveLogger.Log($"SendTcp to phone >{ActivePhone.Extension.ExtenNumber}< failed with exception `{e.Message}`", AsteriskCallManager.Plugin.VerboseLevel.AmiSend, null, ActivePhone.Extension.ExtenNumber, ActivePhone);
          // Exceptions are turned into a failed Result, so callers get a value instead of an
          // exception.
          return Result.FAIL + LogException(e);
        }
      }, ct).ConfigureAwait(false);
    }

    private async Task PerformDisconnectAsync(double connectionUniqueId)
    {
      // Only then run the disconnect action
      try
      {
        // Cancel all ongoing async idle and action tasks here, by thread signal
        ConnectCancellationTokenSource.Cancel();

        // Produce two packet send commands, the first one sends the appetizer,
        // the second one sends the main meal
        Result logoffResult = await SendMessageAsync(AMIMessage.Create("Action", "Logoff", ActivePhone), CancellationToken.None);
        Result closeResult = await SendMessageAsync(AMIMessage.Create("Action", "Close", ActivePhone), CancellationToken.None);

        ActiveServer.ActiveLogger.Log($"Network/Disconnect: Logout attempt with Result1: {logoffResult.IsOK} & Result2: {closeResult.IsOK}", AsteriskCallManager.Plugin.VerboseLevel.ApiDebug, null, ActivePhone.Extension.ExtenNumber, ActivePhone);
      }
      catch (Exception ex)
      {
        ActiveServer.ActiveLogger.Log($"Network/Disconnect: LogoffAndCloseFailed with Message: {ex.Message}", AsteriskCallManager.Plugin.VerboseLevel.ApiDebug);
      }
      finally
      {
        // Supress all exceptions and definitly do:
        ActionIdHandlers.Clear();
        // The finally block runs even if logoff fails, so handlers and state are always reset.
        IsConnected = false;

        // Close all regular connection functions
        if (this.ActivePhone != null)
        {
          // The client is disposed only after both messages were tried; OnDisconnected is raised
          // without a null check.
          this.ActivePhone.AMITcpClient?.Dispose();

          // Fire event break up
          OnDisconnected(this, new AMIEventArgs("Disconnected"));
        }
      }
    }

    private async Task PerformConnectAsync(Phone phone)
    {
      // Cache the phone
      ActivePhone = phone;

      // Retry interval
      var waitMilli = Math.Max(250, phone.Extension.Server.CommandErrorSeconds * 1000);

      // Start the login loop
      while (!IsConnected)
      {
        // Run login attempt (async)
        if (await AttemptLogin())
        {
          // Fire event
          OnConnected(this, new AMIEventArgs("Connected"));

          // Output to log
          ActiveServer.ActiveLogger.Log($"{ActivePhone.Extension.ExtenNumber} connected to socket", AsteriskCallManager.Plugin.VerboseLevel.AmiConnect, null, ActivePhone.Extension.ExtenNumber, ActivePhone);

          // On Success
          IsConnected = true;
          // IsConnected is set only after OnConnected has fired, so handlers of that event still
          // see false.
          break;
        }

        ActiveServer.ActiveLogger.Log($"{ActivePhone.Extension.ExtenNumber} cannot connect to socket, yet.", AsteriskCallManager.Plugin.VerboseLevel.AmiConnect, null, ActivePhone.Extension.ExtenNumber, ActivePhone);

        // Wait before the next attempt
        await Task.Delay(TimeSpan.FromMilliseconds(waitMilli));
      }
    }

    private async Task<bool> AttemptLogin()
    {
      // Check for needed settings
      if (ActivePhone?.AMITcpClient == null || ActivePhone.AMITcpClient.Connected || ActivePhone.Extension.Server.Password == null || ActivePhone.Extension.Server.UserName == null)
        return false;

      // Open the socket connection; an unreachable or refusing server is a failed attempt, which
      // the loop in PerformConnectAsync retries with a new client.
      try
      {
        await ActivePhone.AMITcpClient.ConnectAsync(ActivePhone.Extension.Server.VoIPServerOnLine, 5038);
      }
      catch (SocketException)
      {
        ActivePhone.AMITcpClient.Close();
        ActivePhone.AMITcpClient = new TcpClient();
        return false;
      }

      // Login message
      var loginMessage = AMIMessage.Create();
      loginMessage.Action = "login";
      loginMessage["Username"] = ActivePhone.Extension.Server.UserName;
      loginMessage["Secret"] = ActivePhone.Extension.Server.Password;
      loginMessage["Events"] = "ON";
      // The login is sent here and sent again by the query below under a fresh ActionID; only the
      // second reply is matched and checked.
      var loginResult = await SendMessageAsync(loginMessage, ConnectCancellationTokenSource.Token);

      // Retrieve response variable
      var responseMessage = await QueryActionMessageAsync(loginMessage, ConnectCancellationTokenSource.Token);

      // Handle response inside phone object
      ActivePhone.CallManagerLoginResponse = responseMessage;

      // Now check variables for authentication
      var isOK = loginResult &&                                                                                           // TCP command has executed successfully without exception
                 responseMessage != null &&                                                                               // Server has sent answer on our action
                (responseMessage.TryGetValue("Response", out string resultStr) && resultStr == "Success") &&             // ... specifically
                (responseMessage.TryGetValue("ActionID", out resultStr) && resultStr == loginMessage["ActionID"]);   // ... specifically

      // On server login failed, close socket and return
      if (!isOK)
      {
        // A closed client cannot connect again, so the next attempt gets a new one.
        ActivePhone.AMITcpClient.Close();
        ActivePhone.AMITcpClient = new TcpClient();
        return false;
      }

      // Waits a bit time, because AMI spits out garbage otherwise
      await Task.Delay(750);

      // On success, we are authenticated
      IsAuthenticated = true;

      // Raised without a null check, so a subscriber must be attached before connecting or this
      // throws.
      OnAuthenticated(this, new AMIEventArgs(""));

      // Sent without awaiting its reply; the answer arrives as an ordinary incoming message.
      await SendMessageAsync(AMIMessage.Create("action", "CoreStatus"), CancellationToken.None);
      return true;
    }

    private async void TryReconnectAsync(double connectionUniqueId)
    {
      // Idle for a specific time (also in case of the disconnect erroring)
      while (UpTime.Elapsed.TotalSeconds <= (ActivePhone.Extension.Server.IdleTime > 0 ? ActivePhone.Extension.Server.IdleTime : 10))
        await Task.Delay(TimeSpan.FromSeconds(0.5));

      // Try terminating and starting the async connecting function
      if ((connectionUniqueId == ActivePhone.Extension.Server.UniqueId) && IsConnected)
        (await ConnectAsync(ActivePhone).ConfigureAwait(false)).IgnoreAwait();
    }
    #endregion

    #region Helpers

    /// <summary>
    /// Reads one message out of the given string builder.
    /// If there is no complete message in the string builder yet, null is returned.
    /// </summary>
    /// <param name="sb"></param>
    /// <returns></returns>
    private static string ReadMessage(StringBuilder sb)
    {
      // A message is build like this:
      // key: val\r\n
      // key:val\r\n
      // \r\n
      // Take this in mind, while parsing the incomincing message
      var length = sb.Length;
      var emptyLines = 0;
      for (var i = 0; i < length; ++i)
      {
        if (sb[i] == '\n')
        {
          if (++emptyLines == 2)
          {
            // Two '\n' with only '\r' between them end a message. For "A: 1\r\n\r\n", i is 7 and
            // the slice takes 6 chars, "A: 1\r\n", so the text keeps the last line's CRLF but
            // drops the blank line's '\r'.
            var msg = sb.ToString(0, i - 1);
            // Consumed text and the blank line are removed, so leftover bytes of a later message
            // stay in the builder for the next call or the next read.
            sb.Remove(0, i + 1);
            return msg;
          }
        }
        else if (sb[i] != '\r')
        {
          // Any character other than CR or LF resets the count, so one line break within a message
          // never ends it.
          emptyLines = 0;
        }
      }
      // An incomplete message stays in the builder untouched; the caller appends more bytes and
      // scans again from the start.
      return null;
    }

    /// <summary>
    /// Helps converting an exception into a "fake logging message"
    /// </summary>
    /// <param name="ex"></param>
    private Result LogException(Exception ex)
    {
      // Recursively resolve inner exceptions...
      while ((ex as AggregateException)?.InnerExceptions != null)
      {
        ex = ((AggregateException)ex).Flatten().InnerExceptions.FirstOrDefault();
      }

      // Recursively resolve inner exceptions...
      while (ex.InnerException != null)
      {
        ex = ex.InnerException;
      }

      // Log exception within loggers
      ActiveServer.ActiveLogger.Log($"Exception: {ex.Message}", AsteriskCallManager.Plugin.VerboseLevel.AmiRead, null, ActivePhone.Extension.ExtenNumber, ActivePhone);

      return Result.FAIL + ActiveServer.ActiveCallManager.ActiveInterface.CreateTypedMessage(ex.Message);
    }

    #endregion

    #region Dispose pattern

    // To detect redundant calls
    private bool disposedValue;

    protected virtual void Dispose(bool disposing)
    {
      if (disposedValue)
        return;

      // Set before any cleanup so repeated Dispose calls return at once.
      disposedValue = true;

      // Suppress finalization
      GC.SuppressFinalize(this);
    }

    #endregion

  }
}
