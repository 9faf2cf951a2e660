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
        #region Commands

        /// <summary>
        /// Sends this view model as the message. Listeners decide what logging out means.
        /// </summary>
        public AsteriskCallManagerPluginAPI.Commands.DelegateCommand LogoutCommand => new(() =>
        {
            MessengerInstance.Send(this);
        });

        #endregion Commands

        #region Properties

        public AsteriskCallManagerPluginAPI.IAMIClient AMIClient { get; set; }
        public IPhoneManager PhoneManager { get; set; }
        /// <summary>
        /// ShowQueueButton and LoginButtonVisibility are separate properties, and nothing here
        /// keeps them in sync.
        /// </summary>
        public bool ShowQueueButton { get; set; }
        public System.Windows.Visibility LoginButtonVisibility { get; set; }

        #endregion Properties
    }
}
