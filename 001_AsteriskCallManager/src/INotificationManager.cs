/*
 * Contract for notifications: build one around a UserControl with an optional lifetime in
 * milliseconds, show it, cancel it by object or Guid, and register a NotificationContainer.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Controls;

namespace AsteriskCallManager
{
    public interface INotificationManager
    {
        Notification CreateNotification(UserControl userControl, int? milliseconds = null);
        Task ShowAsync(Notification notification);
        void Cancel(Guid guid);
        void Cancel(Notification notification);
        void RegisterNotificationContainer(NotificationContainer notificationContainer);
    }
}
