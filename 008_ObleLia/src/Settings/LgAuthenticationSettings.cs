/*
 * Holds the sign-in settings: the refresh token and the notification flag raise property-change
 * notifications, so bound views follow them. The service addresses and the token key are plain
 * properties with defaults.
 */
using AsteriskCallManagerPluginAPI;

namespace ObleLia.Settings
{
    public partial class LgAuthenticationSettings:AppSetting
    {
        /// <summary>
        /// Null until a token is stored.
        /// </summary>
        private string refreshToken;
        // A fresh install reminds the user to sign in.
        private bool showSignInNotifications = true;

        public string RefreshToken
        {
            get => refreshToken; set
            {
                refreshToken = value;
                NotifyPropertyChanged();
            }
        }
        public bool ShowSignInNotifications
        {
            get => showSignInNotifications;
            set
            {
                showSignInNotifications = value;
                NotifyPropertyChanged();
            }
        }
        // The services' addresses and the token issuer's public key; a run can point them at
        // another host, e.g. a stand-in on 127.0.0.1.
        public string ApiAddress { get; set; } = Utils.DevBuildType == null ?
            "https://api2.callmanager.example" :
            "https://devapi2.callmanager.example";
        /// <summary>
        /// Oauth2Manager loads the settings afresh on each sign-in, so a changed address is used on
        /// the next attempt.
        /// </summary>
        public string AuthorizeAddress { get; set; } = "https://oauth2.callmanager.example/authorize";
        public string TokenAddress { get; set; } = "https://oauth2.callmanager.example/token";
        /// <summary>
        /// The key is written in the RSA XML format, with a base64 Modulus and Exponent.
        /// </summary>
        public string TokenPublicKey { get; set; } = "<RSAKeyValue><Modulus>zlDs/IW1tIkSJ9G+clkkm0DSb4MmwfVm9WB0CAZ9A1Iatzcm5lxayZmpYsU9XUbcOS2KzE3Dr1VWgmyEnC/KZpDXyRUmoTocQHXGqKahKdLvutC/umXooMW9KReYQ+6ModXYPkBRbMAhqlAOSeDF1IYFmiGxPYe5lziWJ+ANGk8X787eRD99D+hpVb3v4lLYtb+rULHrIoxMjgk5mLqmnbzu2jHEXzx7BRq5kW9VYut6DoBqwWl3PpLNdDoOTgGiBIjanYj9B7apyCy3mK3dc9ND/StdOfhUM+CATRDCuUrvQ937MxRVn7VdhloHpWTqLcyhkLWyNBXlZUVbn7NrFw==</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";
        /// <summary>
        /// The AppSetting base class requires this override.
        /// </summary>
        public override string FileName => "LgAuthenticationSettings";
    }
}
