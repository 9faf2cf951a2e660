using AsteriskCallManagerPluginAPI;
using AsteriskCallManagerPluginAPI.Commands;
using AsteriskCallManagerPluginAPI.Events;
using ObleLia.Model.Api2Client;
using ObleLia.Models;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Windows;
using ObleLia.Settings;

namespace ObleLia
{
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// Settings ViewModel for <see cref="SettingsUc"/>
    /// </summary>
    /// <seealso cref="AsteriskCallManagerPluginAPI.ObservableObject" />
    /// <seealso cref="ObleLia.SettingsUCViewModel" />
    public partial class SettingsUCViewModel : ObservableObject
    {
        private ClaimsPrincipal user;
        /// <summary>
        /// The screen starts in the signed-out state. Setting User keeps these two visibilities
        /// opposite.
        /// </summary>
        private Visibility? isAuthenticatedVisibility = Visibility.Collapsed;
        private Visibility? notAuthenticatedVisibility = Visibility.Visible;
        private string pictureUri;
        private string iat;
        private string name;
        private string firstName;
        private string email;
        private string personId;
        private bool showSignInNotifications;
        /// <summary>
        /// This starts as a fresh instance holding the default addresses, not values loaded from
        /// storage.
        /// </summary>
        private LgAuthenticationSettings serviceSettings = new LgAuthenticationSettings();

        /// <summary>
        /// Gets or sets the sign-in command.
        /// </summary>
        /// <value>
        /// The sign-in command.
        /// </value>
        public DelegateCommand SignInCommand { get; set; }

        /// <summary>
        /// Gets or sets the sign out command.
        /// </summary>
        /// <value>
        /// The sign out command.
        /// </value>
        public DelegateCommand SignOutCommand { get; set; }

        /// <summary>
        /// Gets or sets the close command.
        /// </summary>
        /// <value>
        /// The close command.
        /// </value>
        public DelegateCommand CloseCommand { get; set; }

        /// <summary>
        /// Gets or sets the save settings command.
        /// </summary>
        /// <value>
        /// The save settings command.
        /// </value>
        public DelegateCommand SaveSettingsCommand { get; set; }

        /// <summary>
        /// Gets or sets the refresh caller id command.
        /// </summary>
        public DelegateCommand RefreshCallerIdCommand { get; set; }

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
                // Every display property is rebuilt from the claims. A null user clears them all,
                // and the picture falls back to the generic image.
                user = value;
                // Claim names are matched exactly as written, so "FirstName" and "email" must use
                // this casing.
                Iat = user?.FindFirst("iat")?.Value;
                FirstName = user?.FindFirst("FirstName")?.Value;
                PersonId = user?.FindFirst("PersonId")?.Value;
                Name = user?.FindFirst("Name")?.Value;
                Email = user?.FindFirst("email")?.Value;
                PictureUri = user?.FindFirst("picture")?.Value ?? "Pictures/genericPerson.png";
                // The signed-in state depends on Identity.Name, not on any claim copied above. A
                // principal whose identity has no name shows as signed out.
                if (string.IsNullOrEmpty(User?.Identity?.Name))
                {
                    IsAuthenticatedVisibility = Visibility.Collapsed;
                }
                else
                {
                    IsAuthenticatedVisibility = Visibility.Visible;
                }

                // This stays the opposite of IsAuthenticatedVisibility only when User is set.
                // Setting either visibility directly leaves the other unchanged.
                NotAuthenticatedVisibility = IsAuthenticatedVisibility == Visibility.Collapsed ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether we are authenticated.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is authenticated; otherwise, <c>false</c>.
        /// </value>
        public Visibility? IsAuthenticatedVisibility
        {
            get => isAuthenticatedVisibility;

            set
            {
                isAuthenticatedVisibility = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the is not authenticated.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is not authenticated; otherwise, <c>false</c>.
        /// </value>
        public Visibility? NotAuthenticatedVisibility
        {
            get => notAuthenticatedVisibility;
            set
            {
                notAuthenticatedVisibility = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the picture URI.
        /// </summary>
        /// <value>
        /// The picture URI.
        /// </value>
        public string PictureUri
        {
            get => pictureUri;

            set
            {
                pictureUri = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the Iat string of the User logged in
        /// </summary>
        /// <value>
        /// The Iat.
        /// </value>
        public string Iat
        {
            get => iat;

            set
            {
                iat = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the name string of the User logged in
        /// </summary>
        /// <value>
        /// The Name.
        /// </value>
        public string Name
        {
            get => name;

            set
            {
                name = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the FirstName string of the User logged in
        /// </summary>
        /// <value>
        /// The FirstName.
        /// </value>
        public string FirstName
        {
            get => firstName;

            set
            {
                firstName = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the Email string of the User logged in
        /// </summary>
        /// <value>
        /// The Email.
        /// </value>
        public string Email
        {
            get => email;

            set
            {
                email = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the person identifier.
        /// </summary>
        /// <value>
        /// The person identifier.
        /// </value>
        public string PersonId
        {
            get => personId;

            set
            {
                personId = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [show sign in notifications].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [show sign in notifications]; otherwise, <c>false</c>.
        /// </value>
        public bool ShowSignInNotifications
        {
            // This is the view model's own field. It neither reads nor writes
            // LgAuthenticationSettings.ShowSignInNotifications.
            get => showSignInNotifications;

            set
            {
                showSignInNotifications = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// The settings whose service addresses and token key the settings screen edits.
        /// </summary>
        public LgAuthenticationSettings ServiceSettings
        {
            get => serviceSettings;

            set
            {
                // Only replacing the whole object raises a notification. ApiAddress and the other
                // addresses are plain auto-properties, so edits to them raise none.
                serviceSettings = value;
                NotifyPropertyChanged();
            }
        }
    }
}
