/*
 * Kinds of dismissable notification: an ordinary notice or an error.
 */
namespace AsteriskCallManagerPluginAPI
{
    public enum DismissableNotificationType
    {
        Notification,
        Error
    }
}
