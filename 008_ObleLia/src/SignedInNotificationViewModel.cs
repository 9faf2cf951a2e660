using AsteriskCallManagerPluginAPI;
using AsteriskCallManagerPluginAPI.Commands;
using System.Security.Claims;

namespace ObleLia
{
    public partial class SignedInNotificationViewModel : ObservableObject
    {
        private ClaimsPrincipal user;

        public SignedInNotificationViewModel(ClaimsPrincipal user)
        {
            User = user;
        }

        /// <summary>
        /// Gets or sets the user.
        /// </summary>
        /// <value>
        /// The user.
        /// </value>
        public ClaimsPrincipal User
        {
            get { return user; }

            set
            {
                // PictureUri and Email are computed from User, so they are notified by name
                // whenever User changes.
                user = value;
                NotifyPropertyChanged(nameof(PictureUri));
                NotifyPropertyChanged(nameof(Email));
            }
        }

        /// <summary>
        /// Gets the picture URI.
        /// </summary>
        /// <value>
        /// The picture URI.
        /// </value>
        public string PictureUri
        {
            get => User?.FindFirst("picture")?.Value ?? "Pictures/genericPerson.png";
        }

        /// <summary>
        /// Gets the email.
        /// </summary>
        /// <value>
        /// The email.
        /// </value>
        public string Email
        {
            // With no user or no email claim, a placeholder address is shown.
            get => User?.FindFirst("email")?.Value ?? "user@email.com";
        }
    }
}
