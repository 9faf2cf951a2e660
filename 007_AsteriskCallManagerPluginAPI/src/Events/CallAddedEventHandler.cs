/*
 * Delegate type for handlers taking a sender and CallEventArgs carrying the added call.
 */
namespace AsteriskCallManagerPluginAPI.Events
{
    public delegate void CallAddedEventHandler(object sender, CallEventArgs e);
}
