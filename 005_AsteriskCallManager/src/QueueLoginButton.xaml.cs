using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace AsteriskCallManager
{
    /// <summary>
    /// Interaction logic for QueueLoginButton.xaml
    /// </summary>
    public partial class QueueLoginButton : UserControl
    {
        public QueueLoginButton()
        {
            InitializeComponent();
        }
    }

    public class QueueLoginButtonViewModel : AsteriskCallManagerPluginAPI.ObservableObject
    {
        private bool _showQueueButton;
        private System.Windows.Visibility _loginButtonVisibility = System.Windows.Visibility.Visible;

        public QueueLoginButtonViewModel(AsteriskCallManagerPluginAPI.IAMIClient amiClient, IPhoneManager phoneManager)
        {
            AMIClient = amiClient;
            PhoneManager = phoneManager;
            // The membership list follows the server's queue events, so the buttons swap as the
            // login or logout takes effect.
            amiClient.QueueMembers.CollectionChanged += (s, e) => EvaluateQueueMembers();
            EvaluateQueueMembers();
        }

        #region Commands

        /// <summary>
        /// Dials the queue login feature code of the phone manager (from the server
        /// configuration); the engine falls back to *45 when none is set.
        /// </summary>
        public AsteriskCallManagerPluginAPI.Commands.DelegateCommand LoginCommand => new(async () =>
        {
            await AMIClient.QueueLoginLogout(PhoneManager.QueueLoginFeatureCode, CancellationToken.None);
        });

        /// <summary>
        /// Dials the queue logout feature code, as LoginCommand does the login code.
        /// </summary>
        public AsteriskCallManagerPluginAPI.Commands.DelegateCommand LogoutCommand => new(async () =>
        {
            await AMIClient.QueueLoginLogout(PhoneManager.QueueLogoutFeatureCode, CancellationToken.None);
        });

        #endregion Commands

        #region Properties

        public AsteriskCallManagerPluginAPI.IAMIClient AMIClient { get; set; }
        public IPhoneManager PhoneManager { get; set; }
        /// <summary>
        /// ShowQueueButton (the logout button) is true while the phone is a member of any queue;
        /// LoginButtonVisibility is its opposite. Both are set together in EvaluateQueueMembers.
        /// </summary>
        public bool ShowQueueButton { get => _showQueueButton; set => SetField(ref _showQueueButton, value); }
        public System.Windows.Visibility LoginButtonVisibility { get => _loginButtonVisibility; set => SetField(ref _loginButtonVisibility, value); }

        #endregion Properties

        public void EvaluateQueueMembers()
        {
            ShowQueueButton = AMIClient.QueueMembers.Any();
            LoginButtonVisibility = ShowQueueButton ? Visibility.Collapsed : Visibility.Visible;
        }
    }
}
