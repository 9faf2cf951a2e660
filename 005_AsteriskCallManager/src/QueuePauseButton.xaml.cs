using System.Windows;
using System.Windows.Controls;

namespace AsteriskCallManager
{
    /// <summary>
    /// Interaction logic for QueuePauseButton.xaml
    /// </summary>
    public partial class QueuePauseButton : UserControl
    {
        public QueuePauseButton()
        {
            InitializeComponent();
        }
    }

    public class QueuePauseButtonViewModel : AsteriskCallManagerPluginAPI.ObservableObject
    {
        #region Commands

        /// <summary>
        /// There is one command for both pause and resume. Listeners read IsQueuePaused on the sent
        /// view model to decide which.
        /// </summary>
        public AsteriskCallManagerPluginAPI.Commands.DelegateCommand ToggleQueueCommand => new(() =>
        {
            MessengerInstance.Send(this);
        });

        #endregion Commands

        #region Properties

        public AsteriskCallManagerPluginAPI.IAMIClient AMIClient { get; set; }
        public bool IsQueuePaused { get; set; }
        public System.Windows.Visibility QueueButtonVisibility { get; set; }

        #endregion Properties

        #region Methods

        public void EvaluateQueueMembers()
        {
        }

        #endregion Methods
    }
}
