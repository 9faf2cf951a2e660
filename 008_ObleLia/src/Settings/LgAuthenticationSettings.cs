using AsteriskCallManagerPluginAPI;
using AsteriskCallManagerPluginAPI.Extensibility;

namespace ObleLia.Settings
{
    public partial class LgAuthenticationSettings:AppSetting
    {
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
        public override string FileName => "LgAuthenticationSettings";
    }
}
