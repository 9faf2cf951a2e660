using System;

namespace AsteriskCallManagerPluginAPI.Events
{
    /// <summary>
    /// Carries one AMI message read from the server.
    /// </summary>
    public class MessageEventArgs : EventArgs
    {
        public MessageEventArgs(AMIMessage message)
        {
            Message = message;
        }

        public AMIMessage Message { get; }

        public MessageEventArgs Copy() => new MessageEventArgs(Message.Copy());
    }
}
