/*
 * A content control that shows one notification at a time. Its content is bound to its own
 * Notification property, and its visibility to ShowNotification through a boolean-to-visibility
 * converter. Setting those two properties is therefore all it takes to show, hide or swap a
 * notification.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using AsteriskCallManager.Windows;

namespace AsteriskCallManager
{
    public class NotificationContainer : ContentControl
    {
        public static readonly DependencyProperty NotificationProperty =
            DependencyProperty.Register("Notification", typeof(DependencyObject), typeof(NotificationContainer),
                new PropertyMetadata());
        public static readonly DependencyProperty ShowNotificationProperty =
            DependencyProperty.Register("ShowNotification", typeof(bool), typeof(NotificationContainer),
                new PropertyMetadata(false));

        /// <summary>
        /// Shows Notification as the content, visible while ShowNotification is true.
        /// </summary>
        public NotificationContainer()
        {
            SetBinding(ContentProperty, new Binding(nameof(Notification)) { Source = this });
            SetBinding(VisibilityProperty, new Binding(nameof(ShowNotification)) { Source = this, Converter = MyStaticResources.BooleanToVisibilityConverter });
        }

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
        /// Replaces any current notification; whether it is visible is left to ShowNotification.
        /// </summary>
        public void AddNotification(DependencyObject notification)
        {
            Notification = notification;
        }
    }
}
