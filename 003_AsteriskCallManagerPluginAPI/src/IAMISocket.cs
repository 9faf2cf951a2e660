/*
 * Defines the Asterisk Manager Interface connection: ConnectAsync with a Phone, then
 * authentication, and Disconnect with a reason. Progress shows through the IsConnected,
 * IsConnecting and IsAuthenticated flags and through the OnConnected, OnAuthenticated and
 * OnDisconnected events. Actions go out with SendMessageAsync, or with QueryActionMessageAsync
 * when a reply is awaited, and incoming messages are raised through OnIncomingMessage.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using AsteriskCallManagerPluginAPI.Events;

namespace AsteriskCallManagerPluginAPI
{
    /// <summary>
    /// A connection to an Asterisk Manager Interface: connect, log in, send actions and read
    /// their replies and events.
    /// </summary>
    public interface IAMISocket : INotifyPropertyChanged
    {
        AMIServer ActiveServer { get; set; }
        Phone ActivePhone { get; set; }
        bool IsConnected { get; set; }
        bool IsConnecting { get; set; }
        /// <summary>
        /// Read-only, unlike IsConnected and IsConnecting, which callers may set.
        /// </summary>
        bool IsAuthenticated { get; }
        Stopwatch UpTime { get; set; }
        string UpTimeString { get; }
        string AsteriskVersion { get; set; }
        Version AMIVersion { get; set; }
        CancellationTokenSource ConnectCancellationTokenSource { get; set; }

        event OnConnectedEventHandler OnConnected;
        event DisconnectedEventHandler OnDisconnected;
        event OnAuthenticatedEventHandler OnAuthenticated;
        event MessageEventHandler OnIncomingMessage;

        Task<Result> ConnectAsync(Phone phone);
        void Disconnect(string reason, bool userRequestedDisconnect = false);
        Task<Result> SendMessageAsync(AMIMessage message, CancellationToken ct = default);
        Task<AMIMessage> QueryActionMessageAsync(AMIMessage message);
        Task<AMIMessage> QueryActionMessageAsync(AMIMessage message, CancellationToken ct);
        /// <summary>
        /// The overloads that take isLastMessage return a sequence of messages rather than a single
        /// one.
        /// </summary>
        Task<IEnumerable<AMIMessage>> QueryActionMessageAsync(AMIMessage message, Func<AMIMessage, bool> isLastMessage);
        Task<IEnumerable<AMIMessage>> QueryActionMessageAsync(AMIMessage message, Func<AMIMessage, bool> isLastMessage, CancellationToken ct);
        /// <summary>
        /// A handler is registered per action id and is removed by passing the same id and handler.
        /// </summary>
        void AddActionIdHandler(string actionId, ActionIdEventHandler handler);
        void RemoveActionIdHandler(string actionId, ActionIdEventHandler handler);
    }
}
