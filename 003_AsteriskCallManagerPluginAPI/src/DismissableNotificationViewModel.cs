/*
 * Holds the text and type shown by a dismissable notification, plus a command that runs the close
 * action supplied at construction.
 */
using AsteriskCallManagerPluginAPI.Commands;
using System;

namespace AsteriskCallManagerPluginAPI
{
    public class DismissableNotificationViewModel : ObservableObject
    {
        private string _text = string.Empty;
        public string Text { get { return _text; } set { SetField(ref _text, value); } }

        private DismissableNotificationType _type;
        public DismissableNotificationType Type { get { return _type; } set { SetField(ref _type, value); } }

        public DelegateCommand DismissCommand { get; set; }

        public DismissableNotificationViewModel(Action closeNotification)
        {
            // The action is captured as given; a null action throws only when the command runs.
            DismissCommand = new DelegateCommand(() => { closeNotification(); });
        }
    }
}
