/*
 * Delegate type for handlers taking a sender and CallEventArgs carrying the removed call.
 */
namespace AsteriskCallManagerPluginAPI.Events
{
    public delegate void CallRemovedEventHandler(object sender, CallEventArgs e);
}
