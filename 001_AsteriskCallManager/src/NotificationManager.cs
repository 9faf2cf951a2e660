/*
 * Shows notification controls one at a time in a registered NotificationContainer and queues the
 * rest in arrival order. Each notification gets an action that runs RunNextNotification, and its
 * task is started either directly by ShowAsync or later by ShowNextInQueue. A notification stays
 * until it is cancelled by Guid or by instance, or until its optional timeout ends. Cancelling the
 * visible one hides it and, after a short pause, starts the next queued one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace AsteriskCallManager
{
    public class NotificationManager : INotificationManager
    {
        /// <summary>
        /// Holds every shown notification by Guid, so Cancel(Guid) finds it whether it is waiting
        /// or visible; Dictionary.Add throws if the same notification is shown twice.
        /// </summary>
        Dictionary<Guid, Notification> _notifications { get; }

        public NotificationContainer NotificationContainer { get; set; }

        private List<Notification> Queue { get; }

        private Notification ActiveNotification { get; set; }

        public NotificationManager()
        {
            _notifications = new Dictionary<Guid, Notification>();
            Queue = new List<Notification>();
        }

        /// <summary>
        /// A null milliseconds value means the notification stays until cancelled; nothing is
        /// displayed until ShowAsync is called.
        /// </summary>
        public Notification CreateNotification(UserControl userControl, int? milliseconds = null)
        {
            Notification notification = new Notification(userControl, milliseconds);
            try
            {
                notification.SetAction(async () =>
                {
                    await RunNextNotification(notification);
                });
            }
            catch (OperationCanceledException)
            {
                RemoveNotification(notification);
            }

            return notification;
        }

        private void RemoveNotification(Notification notification)
        {
            if (Queue.Contains(notification))
                Queue.Remove(notification);

            if (_notifications.ContainsKey(notification.Guid))
                _notifications.Remove(notification.Guid);
        }

        public async Task ShowAsync(Notification notification)
        {
            _notifications.Add(notification.Guid, notification);
            // Queued while no container is registered, one is showing or others are already
            // waiting, so arrival order holds.
            if (this.NotificationContainer == null || ActiveNotification != null || Queue.Any())
            {
                Queue.Add(notification);
            }
            else
            {
                //Call the task manually so system has some time to init the view
                if (notification.Task != null && !notification.Task.IsCompleted)
                    notification.Task.Start();
            }

            // The caller resumes only once the notification's task has completed.
            if (notification.Task != null)
                await notification.Task;
        }

        /// <summary>
        /// Puts the control into the container and marks it active. Untimed notifications return
        /// here and stay until Cancel, while timed ones wait out their delay and then take
        /// themselves down. With no container the method returns and nothing is shown.
        /// </summary>
        private async Task RunNextNotification(Notification notification)
        {
            if (this.NotificationContainer == null)
                return;

            this.NotificationContainer.Notification = notification.UserControl;
            this.NotificationContainer.ShowNotification = true;
            ActiveNotification = notification;
            var milliseconds = notification.Milliseconds;
            if (milliseconds != null)
            {
                try
                {
                    await Task.Delay((int)milliseconds, notification.CancellationTokenSource.Token);
                    // When its time is up, a timed notification is taken down like a cancelled one.
                    Cancel(notification);
                }
                catch (OperationCanceledException)
                {
                    Cancel(notification);
                }
            }
        }

        public void Cancel(Guid guid)
        {
            if (_notifications.TryGetValue(guid, out Notification notification))
            {
                Cancel(notification);
            }
        }

        /// <summary>
        /// Because this is async void, callers cannot await it. A queued notification is simply
        /// dropped. The active one is hidden at once, and its content is cleared and the next
        /// queued one started only 500 ms later.
        /// </summary>
        public async void Cancel(Notification notification)
        {
            notification.CancellationTokenSource.Cancel();
            RemoveNotification(notification);
            if (this.NotificationContainer != null)
            {
                if (ActiveNotification == notification)
                {
                    this.NotificationContainer.ShowNotification = false;
                    ActiveNotification = null;
                    await Task.Delay(500);
                    this.NotificationContainer.Notification = null;
                    ShowNextInQueue();
                }
            }
        }

        /// <summary>
        /// Starts only the oldest queued notification; the rest wait until it is cancelled.
        /// </summary>
        private void ShowNextInQueue()
        {
            if (Queue.Any())
            {
                Notification notification = Queue.First();
                Queue.RemoveAt(0);
                if (notification.Task != null && !notification.Task.IsCompleted)
                    notification.Task.Start();
            }
        }

        /// <summary>
        /// Notifications shown before registration wait in the queue, and registering starts the
        /// first of them.
        /// </summary>
        public void RegisterNotificationContainer(NotificationContainer notificationContainer)
        {
            this.NotificationContainer = notificationContainer;
            ShowNextInQueue();
        }
    }
}
