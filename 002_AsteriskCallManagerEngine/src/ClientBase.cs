/*
 * Routes each incoming AMI message to one abstract handler, chosen by the message's "Event" value.
 * The constructor attaches a lambda to the OnIncomingMessage event inherited from AMISocket. That
 * lambda reads the event name, switches on it and calls the matching method with the message.
 * Subclasses implement the handlers and never see the routing. Messages without an "Event" key,
 * and event names that no case lists, reach no handler. Each label comes either from nameof, which
 * ties it to the method name, or from a string literal where the incoming event name is spelled
 * differently.
 */
using AsteriskCallManagerPluginAPI;
using AsteriskCallManagerPluginAPI.Events;

namespace AsteriskCallManagerEngine
{
    /// <summary>
    /// Subclasses supply one handler per listed event, and the base class owns only the routing.
    /// Adding an event therefore means adding both an abstract method here and a case in the
    /// constructor's switch, because neither works without the other.
    /// </summary>
    public abstract class ClientBase : AMISocket
    {
        /// <summary>
        /// The subscription is made once per instance, in the base constructor, before any subclass
        /// constructor body runs. Handlers are only invoked later, each time a message arrives, so
        /// no abstract method is called during construction.
        /// </summary>
        protected ClientBase()
        {
            OnIncomingMessage += (s, a) =>
            {
                // Only the Event lookup reads the copy; every case below passes a.Message itself
                // to its handler.
                var m = a.Copy().Message;
                // A message without an Event key returns here, so no handler is called and nothing
                // else happens to it.
                if (!m.ContainsKey("Event"))
                    return;
                // A switch on a string compares exactly and case-sensitively. A name that matches
                // no label, or matches one only up to case, falls through the switch and is
                // ignored without error.
                switch (m["Event"])
                {
                    // Literal labels are used where the event name differs from the handler name,
                    // e.g. "Agentcallbacklogin" goes to AgentCallbackLogin and "Hangup" goes to
                    // HangUp.
                    case "Agentcallbacklogin":
                        AgentCallbackLogin(a.Message);
                        break;

                    case "Agentcallbacklogoff":
                        AgentCallbackLogOff(a.Message);
                        break;

                    // nameof(AgentCalled) yields "AgentCalled", so for every nameof label,
                    // renaming the handler also changes the event name it accepts. A rename that
                    // breaks the match still compiles; the handler simply stops being called.
                    case nameof(AgentCalled):
                        AgentCalled(a.Message);
                        break;

                    case nameof(AgentComplete):
                        AgentComplete(a.Message);
                        break;

                    case nameof(AgentConnect):
                        AgentConnect(a.Message);
                        break;

                    case nameof(AgentDump):
                        AgentDump(a.Message);
                        break;

                    case "Agentlogin":
                        AgentLogin(a.Message);
                        break;

                    case "Agentlogoff":
                        AgentLogOff(a.Message);
                        break;

                    case nameof(Bridge):
                        Bridge(a.Message);
                        break;

                    case nameof(QueueMemberAdded):
                        QueueMemberAdded(a.Message);
                        break;

                    case nameof(QueueMemberRemoved):
                        QueueMemberRemoved(a.Message);
                        break;

                    case nameof(QueueMemberPause):
                        QueueMemberPause(a.Message);
                        break;

                    case nameof(QueueMemberStatus):
                        QueueMemberStatus(a.Message);
                        break;

                    case nameof(Cdr):
                        Cdr(a.Message);
                        break;

                    case nameof(DialBegin):
                        DialBegin(a.Message);
                        break;

                    case nameof(ExtensionStatus):
                        ExtensionStatus(a.Message);
                        break;

                    case nameof(Status):
                        Status(a.Message);
                        break;

                    case "Hangup":
                        HangUp(a.Message);
                        break;

                    // These two labels equal their method names but are written as literals.
                    // Renaming MusicOnHoldStart or MusicOnHoldStop would therefore leave the
                    // matched event text unchanged.
                    case "MusicOnHoldStart":
                        MusicOnHoldStart(a.Message);
                        break;

                    case "MusicOnHoldStop":
                        MusicOnHoldStop(a.Message);
                        break;

                    case nameof(Hold):
                        Hold(a.Message);
                        break;

                    case nameof(Unhold):
                        Unhold(a.Message);
                        break;

                    case nameof(Join):
                        Join(a.Message);
                        break;

                    case nameof(Leave):
                        Leave(a.Message);
                        break;

                    case nameof(Link):
                        Link(a.Message);
                        break;

                    case nameof(MessageWaiting):
                        MessageWaiting(a.Message);
                        break;

                    // Here the spelling differs only in case ("Newstate" against NewState).
                    // Replacing the literal with nameof would produce "NewState", and the incoming
                    // event would no longer match; the same applies to "NewCallerid", "Newchannel"
                    // and "SetCDRUserField".
                    case "Newstate":
                        NewState(a.Message);
                        break;

                    case "NewCallerid":
                        NewCallerId(a.Message);
                        break;

                    case "Newchannel":
                        NewChannel(a.Message);
                        break;

                    case "Newexten":
                        NewExten(a.Message);
                        break;

                    case nameof(ParkedCall):
                        ParkedCall(a.Message);
                        break;

                    case nameof(Rename):
                        Rename(a.Message);
                        break;

                    case "SetCDRUserField":
                        SetCdrUserField(a.Message);
                        break;

                    case nameof(Unlink):
                        Unlink(a.Message);
                        break;

                    case nameof(UnParkedCall):
                        UnParkedCall(a.Message);
                        break;

                    case nameof(Alarm):
                        Alarm(a.Message);
                        break;

                    case nameof(AlarmClear):
                        AlarmClear(a.Message);
                        break;

                    case nameof(LogChannel):
                        LogChannel(a.Message);
                        break;

                    case nameof(PeerStatus):
                        PeerStatus(a.Message);
                        break;

                    case nameof(Registry):
                        Registry(a.Message);
                        break;

                    case nameof(Reload):
                        Reload(a.Message);
                        break;

                    case nameof(Shutdown):
                        Shutdown(a.Message);
                        break;

                    case nameof(ConfbridgeJoin):
                        ConfbridgeJoin(a.Message);
                        break;

                    case nameof(NewConnectedLine):
                        NewConnectedLine(a.Message);
                        break;

                    case nameof(ConfbridgeTalking):
                        ConfbridgeTalking(a.Message);
                        break;

                    case nameof(ConfbridgeMute):
                        ConfbridgeMute(a.Message);
                        break;

                    case nameof(ConfbridgeUnmute):
                        ConfbridgeUnmute(a.Message);
                        break;

                    case nameof(ConfbridgeLeave):
                        ConfbridgeLeave(a.Message);
                        break;
                }
            };
        }

        /// <summary>
        /// Each handler is called only from the switch in the constructor, with the message whose
        /// Event value selected it, so implementations can rely on that key being present.
        /// </summary>
        public abstract void Shutdown(AMIMessage message);

        public abstract void Reload(AMIMessage message);

        public abstract void Registry(AMIMessage message);

        public abstract void PeerStatus(AMIMessage message);

        public abstract void LogChannel(AMIMessage message);

        public abstract void AlarmClear(AMIMessage message);

        public abstract void Alarm(AMIMessage message);

        public abstract void UnParkedCall(AMIMessage message);

        public abstract void SetCdrUserField(AMIMessage message);

        public abstract void Rename(AMIMessage message);

        public abstract void ParkedCall(AMIMessage message);

        public abstract void NewCallerId(AMIMessage message);

        public abstract void Link(AMIMessage message);

        public abstract void Leave(AMIMessage message);

        public abstract void Join(AMIMessage message);

        public abstract void Cdr(AMIMessage message);

        public abstract void QueueMemberStatus(AMIMessage message);

        public abstract void QueueMemberPause(AMIMessage message);

        public abstract void QueueMemberRemoved(AMIMessage amiMessage);

        public abstract void QueueMemberAdded(AMIMessage message);

        public abstract void AgentLogOff(AMIMessage message);

        public abstract void AgentLogin(AMIMessage message);

        public abstract void AgentDump(AMIMessage message);

        public abstract void AgentConnect(AMIMessage message);

        public abstract void AgentComplete(AMIMessage message);

        public abstract void AgentCalled(AMIMessage message);

        public abstract void AgentCallbackLogOff(AMIMessage message);

        public abstract void AgentCallbackLogin(AMIMessage message);

        /// <summary>
        /// This handler is reached through the literal "Hangup" label rather than nameof, so
        /// renaming the method does not change which event reaches it.
        /// </summary>
        public abstract void HangUp(AMIMessage m);

        public abstract void NewExten(AMIMessage m);

        public abstract void NewChannel(AMIMessage m);

        public abstract void DialBegin(AMIMessage m);

        public abstract void Status(AMIMessage m);

        public abstract void NewState(AMIMessage m);

        public abstract void ExtensionStatus(AMIMessage m);

        public abstract void Bridge(AMIMessage m);

        public abstract void Unlink(AMIMessage m);

        public abstract void MessageWaiting(AMIMessage m);

        public abstract void Hold(AMIMessage m);

        public abstract void Unhold(AMIMessage m);

        public abstract void MusicOnHoldStart(AMIMessage m);

        public abstract void MusicOnHoldStop(AMIMessage m);

        /// <summary>
        /// ConfbridgeJoin, NewConnectedLine and the other Confbridge handlers all use nameof
        /// labels. Each one matches only an event spelled exactly as its method name.
        /// </summary>
        public abstract void ConfbridgeJoin(AMIMessage m);

        public abstract void NewConnectedLine(AMIMessage m);

        public abstract void ConfbridgeTalking(AMIMessage m);

        public abstract void ConfbridgeMute(AMIMessage message);

        public abstract void ConfbridgeUnmute(AMIMessage message);

        public abstract void ConfbridgeLeave(AMIMessage message);
    }
}
