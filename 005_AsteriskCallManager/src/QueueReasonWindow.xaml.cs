using AsteriskCallManager.Commands;
using AsteriskCallManager.Windows;
using System.Windows;
using System.Windows.Controls;

namespace AsteriskCallManager
{
    /// <summary>
    /// Interaction logic for QueueReasonWindow.xaml
    /// </summary>
    public partial class QueueReasonWindow : CustomWindow
    {
        public QueueReasonWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Unity injects the view model after construction; it is kept as the DataContext.
        /// </summary>
        [Unity.Dependency]
        public QueueReasonWindowViewModel ViewModel
        {
            get { return DataContext as QueueReasonWindowViewModel; }
            set { DataContext = value; }
        }
    }

    public class QueueReasonWindowViewModel : AsteriskCallManagerPluginAPI.ObservableObject
    {
        private QueuePauseReason _reason = QueuePauseReason.Break;

        /// <summary>
        /// The window is only hidden, not closed, so the caller can still read Reason and
        /// OtherReason afterwards.
        /// </summary>
        public DelegateParameterCommand<Window> PauseQueueCommand => new((window) =>
        {
            window.Hide();
        });

        #region Properties

        /// <summary>
        /// Defaults to Break, so the free-text box starts hidden.
        /// </summary>
        public QueuePauseReason Reason
        {
            get => _reason;
            set
            {
                SetField(ref _reason, value);
                InvokePropertyChanged(nameof(OtherTextBoxVisibility));
            }
        }

        public string OtherReason { get; set; }

        /// <summary>
        /// The free-text box shows only when Reason is Other. This is a computed value; the Reason
        /// setter raises its change notification.
        /// </summary>
        public Visibility OtherTextBoxVisibility => Reason == QueuePauseReason.Other ? Visibility.Visible : Visibility.Collapsed;

        #endregion Properties
    }
}
