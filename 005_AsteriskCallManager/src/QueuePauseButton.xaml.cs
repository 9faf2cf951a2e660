using System.Linq;
using System.Threading;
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
        private bool _isQueuePaused;
        private System.Windows.Visibility _queueButtonVisibility = System.Windows.Visibility.Collapsed;

        public QueuePauseButtonViewModel(AsteriskCallManagerPluginAPI.IAMIClient amiClient, IWindowManager windowManager)
        {
            AMIClient = amiClient;
            WindowManager = windowManager;
            // Joining or leaving a queue and each pause or resume of a membership re-evaluate
            // the button.
            amiClient.QueueMembers.CollectionChanged += (s, e) => EvaluateQueueMembers();
            amiClient.QueueMembers.ItemPropertyChanged += (s, e) => EvaluateQueueMembers();
            EvaluateQueueMembers();
        }

        #region Commands

        /// <summary>
        /// There is one command for both pause and resume, decided by IsQueuePaused. Pausing asks
        /// for the reason first; closing the reason window without choosing pauses nothing.
        /// </summary>
        public AsteriskCallManagerPluginAPI.Commands.DelegateCommand ToggleQueueCommand => new(async () =>
        {
            if (IsQueuePaused)
            {
                await AMIClient.UnPauseAllMyQueues(CancellationToken.None);
                return;
            }

            var reasonWindow = WindowManager.CreateWindow<QueueReasonWindow>();
            var closed = false;
            reasonWindow.Closed += (s, e) => closed = true;
            // The reason window hides itself when the user confirms, which ends ShowDialog.
            reasonWindow.ShowDialog();
            if (closed)
                return;
            reasonWindow.Close();

            var viewModel = reasonWindow.ViewModel;
            await AMIClient.PauseAllMyQueues(CancellationToken.None,
                viewModel.Reason == QueuePauseReason.Other ? viewModel.OtherReason : viewModel.Reason.ToString());
        });

        #endregion Commands

        #region Properties

        public AsteriskCallManagerPluginAPI.IAMIClient AMIClient { get; set; }
        public IWindowManager WindowManager { get; set; }
        public bool IsQueuePaused { get => _isQueuePaused; set => SetField(ref _isQueuePaused, value); }
        public System.Windows.Visibility QueueButtonVisibility { get => _queueButtonVisibility; set => SetField(ref _queueButtonVisibility, value); }

        #endregion Properties

        #region Methods

        /// <summary>
        /// The button shows while the phone is a member of any queue, and reads as paused when
        /// every membership is paused.
        /// </summary>
        public void EvaluateQueueMembers()
        {
            var queueMembers = AMIClient.QueueMembers.ToList();
            QueueButtonVisibility = queueMembers.Any() ? Visibility.Visible : Visibility.Collapsed;
            IsQueuePaused = queueMembers.Any() && queueMembers.All(o => o.IsPaused);
        }

        #endregion Methods
    }
}
