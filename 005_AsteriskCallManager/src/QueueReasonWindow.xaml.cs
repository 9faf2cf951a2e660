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

        [Unity.Dependency]
        public QueueReasonWindowViewModel ViewModel
        { get; set; }
    }

    public class QueueReasonWindowViewModel : AsteriskCallManagerPluginAPI.ObservableObject
    {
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
        public QueuePauseReason Reason { get; set; } = QueuePauseReason.Break;

        public string OtherReason { get; set; }

        /// <summary>
        /// The free-text box shows only when Reason is Other. This is a computed value and does not
        /// raise its own change notification.
        /// </summary>
        public Visibility OtherTextBoxVisibility => Reason == QueuePauseReason.Other ? Visibility.Visible : Visibility.Collapsed;

        #endregion Properties
    }
}
