using System.Windows;
using System.Windows.Controls;

namespace AsteriskCallManager
{
    /// <summary>
    /// NotificationManager puts content in Notification and flips ShowNotification; hiding sets the
    /// flag false before the content is cleared.
    /// </summary>
    public class NotificationContainer : ContentControl
    {
        public static readonly DependencyProperty NotificationProperty =
            DependencyProperty.Register("Notification", typeof(DependencyObject), typeof(NotificationContainer),
                new PropertyMetadata());
        public static readonly DependencyProperty ShowNotificationProperty =
            DependencyProperty.Register("ShowNotification", typeof(bool), typeof(NotificationContainer),
                new PropertyMetadata(false));

        public DependencyObject Notification
        {
            get => (DependencyObject)GetValue(NotificationProperty);
            set => SetValue(NotificationProperty, value);
        }

        public bool ShowNotification
        {
            get => (bool)GetValue(ShowNotificationProperty);
            set => SetValue(ShowNotificationProperty, value);
        }

        /// <summary>
        /// Replaces the content only; visibility is left to ShowNotification.
        /// </summary>
        public void AddNotification(DependencyObject notification)
        {
            Notification = notification;
        }
    }
}
