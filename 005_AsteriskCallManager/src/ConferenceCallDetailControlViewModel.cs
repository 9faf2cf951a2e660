/*
 * Backs the detail view of a conference call. It holds dependencies, commands for going back,
 * closing, redialing, removal, muting, unmuting and hanging up, the selected call, and button
 * visibilities. Most visibilities are plain properties. CloseButtonVisibility and
 * BackButtonVisibility depend on flags that HideCloseButton and AlwaysShowBackButton set, and each
 * of those methods raises a change notification so bound buttons update.
 */
#nullable enable
using System.Windows;
using AsteriskCallManager.Commands;
using AsteriskCallManager.DataAccess;
using AsteriskCallManager.PluginManager;
using AsteriskCallManager.Events;
using AsteriskCallManagerEngine.CallManagement;
using AsteriskCallManagerPluginAPI;
using AsteriskCallManagerPluginAPI.Commands;
using AsteriskCallManagerPluginAPI.Utils;

namespace AsteriskCallManager
{
    public partial class ConferenceCallDetailControlViewModel : ObservableObject
    {
        #region dependencies

        public IACMBasicSettings? ACMBasicSettings { get; }

        public IPluginManager? PluginManager { get; }

        public IAsteriskCallManagerGUI? AsteriskCallManagerGui { get; }

        #endregion



        #region DelegateCommand

        public DelegateCommand GoBackCommand { get; set; }

        public DelegateCommand CloseCommand { get; set; }

        #endregion DelegateCommand



        #region DelegateParameterCommand

        public DelegateParameterCommand<IAsteriskCall> RedialCallCommand { get; }

        public DelegateParameterCommand<IAsteriskCall> RemoveFromCallHistoryCommand { get; set; }

        public DelegateParameterCommand<IAsteriskCall> MuteAllCommand { get; set; }

        public DelegateParameterCommand<IAsteriskCall> UnmuteAllCommand { get; set; }

        public DelegateParameterCommand<IAsteriskCall> HangupCallCommand { get; }

        #endregion DelegateParameterCommand

        public ICallViewModel? SelectedCall { get; set; }

        public AddParticipantCallControlViewModel? AddParticipantCallControlViewModel { get; set; }

        /// <summary>
        /// Starts false, so the close button shows until HideCloseButton is called; nothing in this
        /// class sets it back.
        /// </summary>
        private bool _hideCloseButton;

        /// <summary>
        /// Hides the close button
        /// </summary>
        public void HideCloseButton()
        {
            _hideCloseButton = true;

            // CloseButtonVisibility is computed, so without this notification the binding would
            // keep showing the button.
            OnPropertyChanged(nameof(CloseButtonVisibility));
        }

        public void AlwaysShowBackButton()
        {
            _alwaysShowBackButton = true;

            // Tells bindings to re-read BackButtonVisibility after the flag changes.
            OnPropertyChanged(nameof(BackButtonVisibility));
        }

        #region Visibility properties

        public Visibility BackButtonVisibility { get; }

        /// <summary>
        /// A false flag gives Visible; a true flag gives Collapsed.
        /// </summary>
        public Visibility CloseButtonVisibility => _hideCloseButton ? Visibility.Collapsed : Visibility.Visible;

        public Visibility RedialButtonVisibility { get; set; }

        public Visibility RemoveFromHistoryButtonVisibility { get; set; }

        public Visibility MuteButtonsVisibility { get; set; }

        public Visibility LeaveButtonVisibility { get; set; }

        /// <summary>
        /// Gets the visibility of the Add Participant User Control
        /// </summary>
        public Visibility AddParticipantControlVisibility { get; }

        #endregion Visibility properties
    }
}
