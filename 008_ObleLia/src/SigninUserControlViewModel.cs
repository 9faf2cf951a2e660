using AsteriskCallManagerPluginAPI;
using AsteriskCallManagerPluginAPI.Commands;

namespace ObleLia
{
    public partial class SigninUserControlViewModel: ObservableObject
    {
        private string message;

        public SigninUserControlViewModel(string message)
        {
            // The message goes through the property so its notification is raised. The commands
            // are not set here and stay null until the creator assigns them.
            Message = message;
        }

        /// <summary>
        /// Gets or sets the sign-in command.
        /// </summary>
        /// <value>
        /// The sign in command.
        /// </value>
        public DelegateCommand SigninCommand { get; set; }

        /// <summary>
        /// Gets or sets the close command.
        /// </summary>
        /// <value>
        /// The close command.
        /// </value>
        public DelegateCommand CloseCommand { get; set; }

        /// <summary>
        /// Gets or sets the never show command.
        /// </summary>
        /// <value>
        /// The never show command.
        /// </value>
        public DelegateCommand NeverShowCommand { get; set; }

        /// <summary>
        /// Gets or sets the message.
        /// </summary>
        /// <value>
        /// The message.
        /// </value>
        public string Message
        {
            get => message;

            set
            {
                message = value;
                NotifyPropertyChanged();
            }
        }
    }
}
