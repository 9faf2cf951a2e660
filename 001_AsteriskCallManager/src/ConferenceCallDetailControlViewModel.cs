/*
 * Drives the detail panel for a selected conference entry: which action buttons are shown, and
 * what the mute, redial and hangup commands send through the AMI client. Setting SelectedCall
 * moves the property-change subscription from the old call to the new one. It also passes the same
 * selection to the embedded add-participant view model and re-evaluates every button visibility.
 * Any later property change on the call triggers that evaluation again. Mute and add-participant
 * controls need an admin conference call that is not Down. Leave needs the conference channel to
 * be yours. Redial and remove-from-history appear only for a Down call that is not a
 * ConferenceCaller.
 */
using AsteriskCallManager.Commands;
using AsteriskCallManager.PluginManager;
using AsteriskCallManagerPluginAPI;
using AsteriskCallManagerPluginAPI.Commands;
using System.Linq;
using System.Windows;

namespace AsteriskCallManager
{
    public class ConferenceCallDetailControlViewModel : ObservableObject
    {
        private ICallViewModel _selectedCall;
        private AddParticipantCallControlViewModel _addParticipantCallControlViewModel;

        /// <summary>
        /// Visibility.Visible is the enum's default value, so each of these fields starts Visible
        /// except the back button, which the constructor collapses; the evaluated ones are
        /// corrected once SelectedCall is first set.
        /// </summary>
        private Visibility _backButtonVisibility;
        private Visibility _closeButtonVisibility;
        private Visibility _redialButtonVisibility;
        private Visibility _removeFromHistoryButtonVisibility;
        private Visibility _muteButtonsVisibility;
        private Visibility _leaveButtonVisibility;
        private Visibility _addParticipantControlVisibility;

        public IACMBasicSettings ACMBasicSettings { get; }
        public IPluginManager PluginManager { get; }
        public IAsteriskCallManagerGUI AsteriskCallManagerGui { get; }
        private IAMIClient _amiClient { get; }

        public ConferenceCallDetailControlViewModel(IACMBasicSettings acmBasicSettings, IPluginManager pluginManager, IAsteriskCallManagerGUI asteriskCallManagerGui, IAMIClient amiClient)
        {
            ACMBasicSettings = acmBasicSettings;
            PluginManager = pluginManager;
            AsteriskCallManagerGui = asteriskCallManagerGui;
            _amiClient = amiClient;

            // The back button stays hidden until AlwaysShowBackButton is called; nothing else in
            // this class shows it.
            _backButtonVisibility = Visibility.Collapsed;

            CloseCommand = new DelegateCommand(() =>
            {
                // Do nothing
            });

            GoBackCommand = new DelegateCommand(() =>
            {
                // Default to doing nothing
            });

            // Redials by handing the conference room number to the application-wide call command,
            // with the main window as the second argument; a call that is not a ConferenceCall is
            // ignored.
            RedialCallCommand = new DelegateParameterCommand<IAsteriskCall>((IAsteriskCall asteriskCall) =>
            {
                if (asteriskCall is ConferenceCall conferenceCall)
                {
                    App.CallCommand.Execute(conferenceCall.RoomNumber, Application.Current.MainWindow);
                }
            });

            RemoveFromCallHistoryCommand = new DelegateParameterCommand<IAsteriskCall>((IAsteriskCall call) =>
            {

            });

            // Acts only on a conference call with a known room number, because the AMI request is
            // addressed by room number; the unmute command below follows the same rule.
            MuteAllCommand = new DelegateParameterCommand<IAsteriskCall>((IAsteriskCall call) =>
            {
                if (call is ConferenceCall conferenceCall && conferenceCall.RoomNumber is not null)
                {
                    amiClient.MuteAllConferenceUser(conferenceCall.RoomNumber);
                }
            });

            UnmuteAllCommand = new DelegateParameterCommand<IAsteriskCall>((IAsteriskCall call) =>
            {
                if (call is ConferenceCall conferenceCall && conferenceCall.RoomNumber is not null)
                {
                    amiClient.UnmuteAllConferenceUser(conferenceCall.RoomNumber);
                }
            });

            // Starts the hangup without waiting for it to finish; a null parameter is ignored.
            HangupCallCommand = new DelegateParameterCommand<IAsteriskCall>((IAsteriskCall asteriskCall) =>
            {
                asteriskCall?.HangupAsync();
            });

            // The add-participant panel shares this AMI client, and the SelectedCall setter keeps
            // its selection in step with this one.
            _addParticipantCallControlViewModel = new AddParticipantCallControlViewModel(amiClient);
        }

        /// <summary>
        /// The public setter lets embedding code replace the no-op action assigned in the
        /// constructor; CloseCommand works the same way.
        /// </summary>
        public DelegateCommand GoBackCommand { get; set; }

        public DelegateCommand CloseCommand { get; set; }

        public DelegateParameterCommand<IAsteriskCall> RedialCallCommand { get; private set; }

        public DelegateParameterCommand<IAsteriskCall> RemoveFromCallHistoryCommand { get; set; }

        public DelegateParameterCommand<IAsteriskCall> MuteAllCommand { get; set; }

        public DelegateParameterCommand<IAsteriskCall> UnmuteAllCommand { get; set; }

        public DelegateParameterCommand<IAsteriskCall> HangupCallCommand { get; private set; }

        public ICallViewModel SelectedCall
        {
            get { return _selectedCall; }
            set
            {
                // Detach from the outgoing call before replacing it, so a call that is no longer
                // shown stops triggering re-evaluation and is not kept alive by this handler.
                if (SelectedCall != null)
                {
                    SelectedCall.Call.PropertyChanged -= Call_PropertyChanged;
                }
                SetField(ref _selectedCall, value);
                if (SelectedCall != null)
                {
                    SelectedCall.Call.PropertyChanged += Call_PropertyChanged;
                }
                // The embedded panel always gets the same call as this panel, including null when
                // the selection is cleared.
                AddParticipantCallControlViewModel.SelectedCall = SelectedCall;
                EvaluateAllButtonVisibility();
            }
        }

        public AddParticipantCallControlViewModel AddParticipantCallControlViewModel
        {
            get { return _addParticipantCallControlViewModel; }
            set { SetField(ref _addParticipantCallControlViewModel, value); }
        }

        /// <summary>
        /// Reacts to any property change, not only State, because admin rights and the channel also
        /// feed the visibility rules.
        /// </summary>
        private void Call_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            EvaluateAllButtonVisibility();
        }

        private void EvaluateAllButtonVisibility()
        {
            EvaluateRemoveFromHistoryButtonVisibility();
            EvaluateRedialButtonVisibility();
            EvaluateMuteButtonsVisibility();
            EvaluateLeaveButtonVisibility();
            EvaluateAddParticipantVisibility();
        }

        private void EvaluateAddParticipantVisibility()
        {
            var conferenceCall = SelectedCall?.Call as ConferenceCall;
            if (conferenceCall is not null)
            {
                // Example: an admin conference that is Ringing shows the control, and the same
                // conference once Down hides it; a non-admin never sees it.
                if (conferenceCall.YouAreAdmin == false || SelectedCall?.Call.State == CallStates.Down)
                {
                    AddParticipantControlVisibility = Visibility.Collapsed;
                }
                else
                {
                    AddParticipantControlVisibility = Visibility.Visible;
                }
            }
            else
            {
                AddParticipantControlVisibility = Visibility.Collapsed;
            }
        }

        private void EvaluateLeaveButtonVisibility()
        {
            var conferenceCall = SelectedCall?.Call as ConferenceCall;
            if (conferenceCall is not null)
            {
                // A null channel is passed as an empty string so IsMyChannel always gets a string;
                // the client decides whether that counts as yours.
                if (_amiClient.IsMyChannel(conferenceCall.Channel ?? "") == false || SelectedCall?.Call.State == CallStates.Down)
                {
                    LeaveButtonVisibility = Visibility.Collapsed;
                }
                else
                {
                    LeaveButtonVisibility = Visibility.Visible;
                }
            }
            else
            {
                LeaveButtonVisibility = Visibility.Collapsed;
            }
        }

        private void EvaluateMuteButtonsVisibility()
        {
            var conferenceCall = SelectedCall?.Call as ConferenceCall;
            if (conferenceCall is not null)
            {
                if (conferenceCall.YouAreAdmin == false || SelectedCall?.Call.State == CallStates.Down)
                {
                    MuteButtonsVisibility = Visibility.Collapsed;
                }
                else
                {
                    MuteButtonsVisibility = Visibility.Visible;
                }
            }
            else
            {
                MuteButtonsVisibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// With no selection, SelectedCall?.Call.State yields null, which is not equal to Down, so
        /// the button is collapsed; it is Visible only for a Down call that is not a
        /// ConferenceCaller.
        /// </summary>
        private void EvaluateRedialButtonVisibility()
        {
            // ConferenceCaller is the consecutive calls to a conference from
            // this log the caller on the conference. We don't want to allow
            // redialig of that because it could result in a NEW conference call
            // If we later determine that we need/want it we should only allow
            // calls to ConferenceCaller for the same phone number
            RedialButtonVisibility = (SelectedCall?.Call is ConferenceCaller ||
                                    SelectedCall?.Call.State != CallStates.Down)
                                    ? Visibility.Collapsed
                                    : Visibility.Visible;
        }

        /// <summary>
        /// Uses the same test as redial: with no selection, or for a live call or a
        /// ConferenceCaller, the button is hidden.
        /// </summary>
        private void EvaluateRemoveFromHistoryButtonVisibility()
        {
            // ConferenceCaller is the consecutive calls to a conference from
            // this log the caller on the conference. We don't want to allow
            // removing from history because it is unique to the system data base
            RemoveFromHistoryButtonVisibility = (SelectedCall?.Call is ConferenceCaller ||
                                    SelectedCall?.Call.State != CallStates.Down)
                                    ? Visibility.Collapsed
                                    : Visibility.Visible;
        }

        /// <summary>
        /// Nothing in this class turns the close button back on once this has been called.
        /// </summary>
        public void HideCloseButton()
        {
            CloseButtonVisibility = Visibility.Collapsed;
        }

        public void AlwaysShowBackButton()
        {
            BackButtonVisibility = Visibility.Visible;
        }

        public Visibility BackButtonVisibility
        {
            get { return _backButtonVisibility; }
            private set { SetField(ref _backButtonVisibility, value); }
        }

        public Visibility CloseButtonVisibility
        {
            get { return _closeButtonVisibility; }
            private set { SetField(ref _closeButtonVisibility, value); }
        }

        public Visibility RedialButtonVisibility
        {
            get { return _redialButtonVisibility; }
            set { SetField(ref _redialButtonVisibility, value); }
        }

        public Visibility RemoveFromHistoryButtonVisibility
        {
            get { return _removeFromHistoryButtonVisibility; }
            set { SetField(ref _removeFromHistoryButtonVisibility, value); }
        }

        public Visibility MuteButtonsVisibility
        {
            get { return _muteButtonsVisibility; }
            set { SetField(ref _muteButtonsVisibility, value); }
        }

        public Visibility LeaveButtonVisibility
        {
            get { return _leaveButtonVisibility; }
            set { SetField(ref _leaveButtonVisibility, value); }
        }

        public Visibility AddParticipantControlVisibility
        {
            get { return _addParticipantControlVisibility; }
            private set { SetField(ref _addParticipantControlVisibility, value); }
        }
    }
}
