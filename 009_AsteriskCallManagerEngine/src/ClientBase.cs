/*
 * Declares what a concrete AMI client has to supply. The abstract ClientBase, built on AMISocket,
 * has one abstract handler per Asterisk event, and each handler takes that event's AMIMessage. The
 * AMIMessageEventNames enum lists the event names, and each name can be paired with a handler by
 * matching the text without regard to case. Status is the exception, because it has a handler but
 * no enum member.
 */
using AsteriskCallManagerPluginAPI;

namespace AsteriskCallManagerEngine
{
    /// <summary>
    /// A concrete subclass has to override all 48 handlers, even the ones it ignores, or it won't
    /// compile. Nothing in this class decides which handler receives a message.
    /// </summary>
    public abstract class ClientBase : AMISocket
    {
        #region AMIMessages
        //
        // Events
        //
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
        public abstract void HangUp(AMIMessage m);
        public abstract void NewExten(AMIMessage m);
        public abstract void NewChannel(AMIMessage m);
        public abstract void DialBegin(AMIMessage m);
        /// <summary>
        /// Status is the only handler here with no member in AMIMessageEventNames.
        /// </summary>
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
        public abstract void ConfbridgeJoin(AMIMessage m);
        public abstract void NewConnectedLine(AMIMessage m);
        public abstract void ConfbridgeTalking(AMIMessage m);
        public abstract void ConfbridgeMute(AMIMessage message);
        public abstract void ConfbridgeUnmute(AMIMessage message);
        public abstract void ConfbridgeLeave(AMIMessage message);
        #endregion
    }

    /// <summary>
    /// Names of the events the handlers cover. Several differ in case from their handler (Hangup
    /// and HangUp, Newstate and NewState, Agentcallbacklogin and AgentCallbackLogin), so pairing a
    /// name with a handler by text needs a case-insensitive match.
    /// </summary>
    public enum AMIMessageEventNames
    {
        /// <summary>
        /// The members have no explicit values, so their numbers follow declaration order from 0.
        /// Inserting a member shifts every later value. The order is also unrelated to the order of
        /// the handlers in ClientBase.
        /// </summary>
        Agentcallbacklogin,
        Agentcallbacklogoff,
        AgentCalled,
        AgentComplete,
        AgentConnect,
        AgentDump,
        /// <summary>
        /// Case also differs for Agentlogin, Agentlogoff, Agentcallbacklogoff, NewCallerid,
        /// Newchannel, Newexten and SetCDRUserField.
        /// </summary>
        Agentlogin,
        Agentlogoff,
        Bridge,
        QueueMemberAdded,
        QueueMemberRemoved,
        QueueMemberPause,
        QueueMemberStatus,
        Cdr,
        DialBegin,
        ExtensionStatus,
        Hangup,
        MusicOnHoldStart,
        MusicOnHoldStop,
        Hold,
        Unhold,
        Join,
        Leave,
        Link,
        MessageWaiting,
        Newstate,
        NewCallerid,
        Newchannel,
        Newexten,
        ParkedCall,
        Rename,
        SetCDRUserField,
        Unlink,
        UnParkedCall,
        Alarm,
        AlarmClear,
        LogChannel,
        PeerStatus,
        Registry,
        Reload,
        Shutdown,
        ConfbridgeJoin,
        NewConnectedLine,
        ConfbridgeTalking,
        ConfbridgeMute,
        ConfbridgeUnmute,
        ConfbridgeLeave,
    }
}
