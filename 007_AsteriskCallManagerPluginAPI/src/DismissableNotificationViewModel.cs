using AsteriskCallManagerPluginAPI.Commands;
using System;

namespace AsteriskCallManagerPluginAPI
{
    /// <summary>
    /// ViewModel for a dismissable card popup.
    /// </summary>
    public class DismissableNotificationViewModel : ObservableObject
    {
        /// <summary>
        /// Gets the unique id of the notification.
        /// </summary>
        internal Guid Id { get; } = Guid.NewGuid();

        /// <summary>
        /// Gets or sets the text of the dialog.
        /// </summary>
        public string Text { get; set; } 

        /// <summary>
        /// Gets or sets the type of the notification.
        /// </summary>
        public DismissableNotificationType Type { get; set; } = DismissableNotificationType.Notification;

        /// <summary>
        /// Gets or sets the <see cref="DelegateCommand"/> to call when the user clicks the dismiss button.
        /// </summary>
        public DelegateCommand  DismissCommand { get; set; }

        /// <summary>
        /// Initialize a new <see cref="DismissableNotificationViewModel"/> instance.
        /// </summary>
        /// <param name="closeNotification">The action to call when the dialog is dismissed.</param>
        public DismissableNotificationViewModel(Action closeNotification)
        {
            // Dismissing runs closeNotification directly; Text and Type raise no change
            // notification, so they should be set before the view binds.
            DismissCommand = new DelegateCommand(closeNotification);
        }
    }
}
