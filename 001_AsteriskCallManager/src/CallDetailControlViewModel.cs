/*
 * Backs a call detail panel: it holds the selected call, exposes commands that act on that call
 * through the AMI client, and works out which buttons and sub-panels are visible. Setting
 * SelectedCall moves event subscriptions from the old call to the new one, passes the call to the
 * transfer, merge and caller-id view models, and re-evaluates every visibility. Property changes
 * on the selected call and on the AMI client's active calls feed back into
 * EvaluateAllButtonVisibility, so the buttons follow call state without the view asking. Moving
 * between the root layout and the transfer or merge panel is done by setting layout visibility
 * flags together in NavigateToRoot, ShowTransferControl and ShowMergeControl.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using AsteriskCallManager.Commands;
using AsteriskCallManager.PluginManager;
using AsteriskCallManagerPluginAPI;
using AsteriskCallManagerPluginAPI.Commands;

namespace AsteriskCallManager
{
    /// <summary>
    /// Stores every bindable value through SetField from ObservableObject. The constructor also
    /// listens to this object's own PropertyChanged, so a SelectedCall notification resets the
    /// layout to root.
    /// </summary>
    public class CallDetailControlViewModel : ObservableObject
    {
        /// <summary>
        /// Set once by AlwaysShowBackButton and never cleared. It is read only in NavigateToRoot,
        /// to decide whether the back button stays visible on the root layout.
        /// </summary>
        private bool _alwaysShowBackButton;

        /// <summary>
        /// Both child view models are created in the constructor and receive every SelectedCall
        /// assignment, so their panels work on the same call as this view model.
        /// </summary>
        private TransferCallControlViewModel _transferCallControlViewModel;
        private MergeCallControlViewModel _mergeCallControlViewModel;

        private CallerIdSelectionUserControlViewModel _callerIdSelectionUserControlViewModel;

        private CallerIdInformationUserControlViewModel _callerIdInformationUserControlViewModel;

        /// <summary>
        /// The current call wrapper. Its Call member is what the commands and visibility rules
        /// inspect, and it is null when nothing is selected.
        /// </summary>
        private ICallViewModel _selectedCall;

        private Visibility _backButtonVisibility;
        private Visibility _closeButtonVisibility;
        private Visibility _actionButtonsVisibility;
        private Visibility _mergeControlVisibility;
        private Visibility _callerIdSelectionUserControlVisibility;
        private Visibility _transferControlVisibility;
        private Visibility _addParticipantControlVisibility;
        private Visibility _clientDetailControlVisibility;
        /// <summary>
        /// True while the root layout (action buttons and client details) is shown. False while the
        /// transfer or merge panel replaces it.
        /// </summary>
        private bool _isOnRoot;

        private Visibility _answerButtonVisibility;

        private Visibility _transferButtonVisibility;

        private Visibility _muteButtonVisibility;

        private Visibility _endButtonVisibility;

        private Visibility _leaveButtonVisibility;

        private Visibility _kickButtonVisibility;

        private Visibility _redialButtonVisibility;

        private Visibility _wrongContactVisibility;

        private Visibility _removeFromHistoryButtonVisibility;

        private Visibility _declineButtonVisibility;

        private Visibility _mergeButtonVisibility;

        private Visibility _callerIdInformationUserControlVisibility;

        private bool _isMuted;

        /// <summary>
        /// Builds every command before the child view models, then puts the view in its root
        /// layout. No call is selected yet, so no call or active-call events are subscribed until
        /// SelectedCall is first set.
        /// </summary>
        public CallDetailControlViewModel(IACMBasicSettings acmBasicSettings, IPluginManager pluginManager, IAsteriskCallManagerGUI asteriskCallManagerGui, IAMIClient amiClient)
        {
            _amiClient = amiClient;

            ACMBasicSettings = acmBasicSettings;
            PluginManager = pluginManager;

            AsteriskCallManagerGui = asteriskCallManagerGui;

            CloseCommand = new DelegateCommand(() =>
            {
            });

            // Back always returns to root, which hides both the transfer and the merge panel,
            // whichever one is open.
            GoBackCommand = new DelegateCommand(NavigateToRoot);

            // Any SelectedCall notification, including one for null, sends the view back to root.
            // This way a transfer or merge panel opened for one call is not left open for another.
            this.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(SelectedCall))
                {
                    NavigateToRoot();
                }
            };

            // Only ICall instances carry CallerIdNum. The number is handed to the app-wide call
            // command together with the main window; any other call type makes this a no-op.
            RedialCallCommand = new DelegateParameterCommand<IAsteriskCall>((asteriskCall) =>
            {
                if (asteriskCall is ICall call)
                {
                    App.CallCommand.Execute(call.CallerIdNum, System.Windows.Application.Current.MainWindow);
                }
            });

            // Clearing both the user-selection flag and the chosen lookup result returns the call
            // to its unresolved state. If the call raises PropertyChanged for these,
            // Call_PropertyChanged shows the caller-id selection control again and hides the
            // information and wrong-contact elements.
            DeselectContactCommand = new DelegateParameterCommand<IAsteriskCall>((asteriskCall) =>
            {
                if (asteriskCall is ICall call)
                {
                    call.HasUserSelectedCallerId = false;
                    call.SelectedCallerIdLookupResult = null;
                }
            });

            AnswerCallCommand = new DelegateParameterCommand<IAsteriskCall>((asteriskCall) =>
            {
                if (asteriskCall is ICall call)
                {
                    // Answering is started but not awaited. The buttons change only when the call
                    // later reports a new State through Call_PropertyChanged.
                    call?.AnswerAsync();
                }
            });

            // Works on any IAsteriskCall, including conference entries, not only ICall. A null
            // parameter does nothing.
            HangupCallCommand = new DelegateParameterCommand<IAsteriskCall>((asteriskCall) =>
            {
                asteriskCall?.HangupAsync();
            });

            // Voicemail routing goes through the AMI client rather than the call object. A null
            // parameter is ignored.
            SendToVoicemailCallCommand = new DelegateParameterCommand<IAsteriskCall>((asteriskCall) =>
            {
                if (asteriskCall != null)
                {
                    this._amiClient.IgnoreCallAsync(asteriskCall);
                }
            });

            // The parameter only limits the action to ICall instances. The transfer panel itself
            // works on SelectedCall, which it receives in the SelectedCall setter.
            OpenTransferCommand = new DelegateParameterCommand<IAsteriskCall>((asteriskCall) =>
            {
                if (asteriskCall is ICall call)
                {
                    ShowTransferControl();
                }
            });

            OpenMergeCommand = new DelegateParameterCommand<IAsteriskCall>((asteriskCall) =>
            {
                if (asteriskCall is ICall call)
                {
                    ShowMergeControl();
                }
            });

            // Kicking requires admin rights in at least one of the caller's conference calls. The
            // kick is started without being awaited, and then the selection is cleared. Clearing
            // it unsubscribes from the caller, and the SelectedCall notification returns the view
            // to root.
            KickCallCommand = new DelegateParameterCommand<IAsteriskCall>((asteriskCall) =>
            {
                if (asteriskCall is IConferenceCaller conferenceCaller)
                {
                    if (conferenceCaller.ConferenceCalls.Any(o => o.YouAreAdmin))
                    {
                        conferenceCaller?.KickAsync();

                        SelectedCall = null;
                    }

                }
            });

            // Toggles the caller's mute state in its conference. It needs a non-null channel and
            // admin rights in at least one conference call; otherwise it does nothing.
            MuteCallCommand = new DelegateParameterCommand<IAsteriskCall>((asteriskCall) =>
            {
                if (asteriskCall is IConferenceCaller conferenceCaller && conferenceCaller.Channel != null)
                {
                    if (conferenceCaller.ConferenceCalls.Any(o => o.YouAreAdmin))
                    {
                        // The room comes from the first entry of ConferenceCalls. With no entries
                        // it is null, and the command stops before calling the AMI client.
                        string roomNumber = conferenceCaller.ConferenceCalls.FirstOrDefault()?.RoomNumber;
                        if(roomNumber == null)
                        {
                            return;
                        }

                        // The direction is chosen from the caller's own IsMuted: a caller with
                        // IsMuted true gets UnmuteConferenceUser. This view model's IsMuted
                        // property updates only once the caller reports the change.
                        if (conferenceCaller.IsMuted)
                        {
                            _amiClient.UnmuteConferenceUser(conferenceCaller.Channel, roomNumber);
                        }
                        else
                        {
                            _amiClient.MuteConferenceUser(conferenceCaller.Channel, roomNumber);
                        }
                    }
                }
            });

            RemoveFromCallHistoryCommand = new DelegateParameterCommand<IAsteriskCall>(call =>
            {
            });

            // When a transfer finishes, the transfer view model's completion command sends this
            // view back to root.
            _transferCallControlViewModel = new TransferCallControlViewModel(pluginManager)
            {
                TransferCompleteCommand = new DelegateCommand(() =>
                {
                    NavigateToRoot();
                })
            };

            _mergeCallControlViewModel = new MergeCallControlViewModel(_amiClient);
            // The merge view model's own command is captured before it is replaced. Because of
            // this, the wrapper below calls the original merge and does not call itself.
            var oldMergeCommand = _mergeCallControlViewModel.MergeCallCommand;
            // Runs the original merge first and then returns to root, so the merge panel closes
            // after each merge request.
            _mergeCallControlViewModel.MergeCallCommand = new DelegateParameterCommand<IAsteriskCall>((asteriskCall) =>
            {
                oldMergeCommand.Execute(asteriskCall);
                NavigateToRoot();
            });

            // These two view models get a call only in the SelectedCall setter, and only when the
            // selection wraps an ICall.
            _callerIdSelectionUserControlViewModel = new CallerIdSelectionUserControlViewModel();
            _callerIdInformationUserControlViewModel = new CallerIdInformationUserControlViewModel();

            // Starts at the root layout with the buttons of an empty selection.
            NavigateToRoot();
            // Each visibility rule needs a selected call, so with SelectedCall still null every
            // button and caller-id control evaluates to Hidden and IsMuted to false.
            EvaluateAllButtonVisibility();
        }

        /// <summary>
        /// Opens the transfer panel in place of the root layout. The transfer view model is reset
        /// on each opening, before the panel becomes visible.
        /// </summary>
        private void ShowTransferControl()
        {
            this.TransferCallControlViewModel.Reset();
            this.BackButtonVisibility = Visibility.Visible;
            this.ActionButtonsVisibility = Visibility.Hidden;
            this.ClientDetailControlVisibility = Visibility.Hidden;
            this.MergeControlVisibility = Visibility.Hidden;
            this.TransferControlVisibility = Visibility.Visible;
            this.AddParticipantControlVisibility = Visibility.Hidden;
            this.IsOnRoot = false;
        }

        /// <summary>
        /// Opens the merge panel in place of the root layout. Unlike ShowTransferControl, it resets
        /// nothing and leaves AddParticipantControlVisibility unchanged.
        /// </summary>
        private void ShowMergeControl()
        {
            this.BackButtonVisibility = Visibility.Visible;
            this.ActionButtonsVisibility = Visibility.Hidden;
            this.ClientDetailControlVisibility = Visibility.Hidden;
            this.TransferControlVisibility = Visibility.Hidden;
            this.MergeControlVisibility = Visibility.Visible;
            this.IsOnRoot = false;
        }

        /// <summary>
        /// Restores the root layout. It can be called repeatedly, because each call just sets the
        /// same flags.
        /// </summary>
        private void NavigateToRoot()
        {
            this.BackButtonVisibility = _alwaysShowBackButton ? Visibility.Visible : Visibility.Hidden;
            this.ActionButtonsVisibility = Visibility.Visible;
            this.ClientDetailControlVisibility = Visibility.Visible;
            this.TransferControlVisibility = Visibility.Hidden;
            this.MergeControlVisibility = Visibility.Hidden;
            this.IsOnRoot = true;
        }

        public DelegateCommand CloseCommand { get; set; }

        public DelegateCommand GoBackCommand { get; set; }

        public DelegateParameterCommand<IAsteriskCall> RedialCallCommand { get; private set; }

        public DelegateParameterCommand<IAsteriskCall> DeselectContactCommand { get; private set; }

        public DelegateParameterCommand<IAsteriskCall> AnswerCallCommand { get; private set; }

        public DelegateParameterCommand<IAsteriskCall> HangupCallCommand { get; private set; }

        public DelegateParameterCommand<IAsteriskCall> OpenTransferCommand { get; private set; }

        public DelegateParameterCommand<IAsteriskCall> OpenMergeCommand { get; private set; }

        public DelegateParameterCommand<IAsteriskCall> KickCallCommand { get; private set; }

        public DelegateParameterCommand<IAsteriskCall> MuteCallCommand { get; private set; }

        public DelegateParameterCommand<IAsteriskCall> SendToVoicemailCallCommand { get; private set; }

        public DelegateParameterCommand<IAsteriskCall> RemoveFromCallHistoryCommand { get; set; }

        public TransferCallControlViewModel TransferCallControlViewModel
        {
            get
            {
                return this._transferCallControlViewModel;
            }
            set
            {
                this.SetField(ref this._transferCallControlViewModel, value);
            }
        }

        public MergeCallControlViewModel MergeCallControlViewModel
        {
            get
            {
                return this._mergeCallControlViewModel;
            }
            set
            {
                this.SetField(ref this._mergeCallControlViewModel, value);
            }
        }

        public CallerIdSelectionUserControlViewModel CallerIdSelectionUserControlViewModel
        {
            get
            {
                return this._callerIdSelectionUserControlViewModel;
            }
            set
            {
                this.SetField(ref this._callerIdSelectionUserControlViewModel, value);
            }
        }

        public CallerIdInformationUserControlViewModel CallerIdInformationUserControlViewModel
        {
            get
            {
                return this._callerIdInformationUserControlViewModel;
            }
            set
            {
                this.SetField(ref this._callerIdInformationUserControlViewModel, value);
            }
        }

        /// <summary>
        /// Assigning a different call moves event subscriptions, hands the call to the child view
        /// models and recomputes all visibility. Assigning the same instance again repeats the
        /// hand-off and the evaluation but leaves subscriptions untouched.
        /// </summary>
        public ICallViewModel SelectedCall
        {
            get
            {
                return _selectedCall;
            }

            set
            {
                // Unsubscribing happens before the field changes, because Unsubscribe reads
                // SelectedCall, which at this point still returns the old call.
                if (this._selectedCall != null)
                {
                    if (!ReferenceEquals(this._selectedCall, value))
                    {
                        this.Unsubscribe();
                    }
                }

                // Kept so that, after SetField, the code can still tell whether the selection
                // actually changed.
                var oldValue = this._selectedCall;

                this.SetField(ref this._selectedCall, value);

                // The transfer and merge view models get the new value even when it is null.
                this._transferCallControlViewModel.SelectedCall = this._selectedCall;
                this._mergeCallControlViewModel.SelectedCall = this._selectedCall;

                // When the new selection is null or not an ICall, the caller-id view models keep
                // whatever call they had before.
                if (this._selectedCall?.Call is ICall call)
                {
                    this._callerIdSelectionUserControlViewModel.Call = call;
                    this._callerIdInformationUserControlViewModel.Call = call;
                }

                // Subscribing only on a real change avoids adding the handlers twice when the same
                // call is assigned again. Subscribe runs after SetField, so it attaches to the new
                // call.
                if (!ReferenceEquals(oldValue, value))
                {
                    if (value != null)
                    {
                        this.Subscribe();
                    }
                }

                // Recomputed even when nothing changed, so re-assigning the same call refreshes
                // the buttons.
                this.EvaluateAllButtonVisibility();
            }
        }

        /// <summary>
        /// Detaches from the selected call, from every active call and from the collection itself.
        /// Subscribe attaches the same set, and the setter calls the two in pairs so each handler
        /// is attached once.
        /// </summary>
        private void Unsubscribe()
        {
            if (this.SelectedCall != null)
            {
                this.SelectedCall.Call.PropertyChanged -= Call_PropertyChanged;
            }

            // A ToList snapshot is iterated, so the loop does not walk the live collection while
            // handlers are detached.
            this._amiClient.ActiveCalls.ToList().ForEach(o => { o.PropertyChanged -= ActiveCall_PropertyChanged; });
            this._amiClient.ActiveCalls.CollectionChanged -= ActiveCalls_CollectionChanged;
        }

        private void Subscribe()
        {
            if (this.SelectedCall != null)
            {
                this.SelectedCall.Call.PropertyChanged += Call_PropertyChanged;
            }

            // Active calls that already exist are hooked here; calls added later are hooked in
            // ActiveCalls_CollectionChanged.
            this._amiClient.ActiveCalls.ToList().ForEach(o => { o.PropertyChanged += ActiveCall_PropertyChanged; });
            this._amiClient.ActiveCalls.CollectionChanged += ActiveCalls_CollectionChanged;
        }

        /// <summary>
        /// Reacts to changes on the selected call only. Each group of property names refreshes just
        /// the elements that depend on it.
        /// </summary>
        private void Call_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(AsteriskCallManagerPluginAPI.ICall.State) || e.PropertyName == nameof(AsteriskCallManagerPluginAPI.IConferenceCaller.IsMuted) || e.PropertyName == nameof(AsteriskCallManagerPluginAPI.ICall.IsFeatureCode))
            {
                this.EvaluateAllButtonVisibility();

                // Once the selected call goes Down, any open transfer or merge panel is closed.
                // For example, a call that reaches Down while the transfer panel is open returns
                // the view to root.
                if(SelectedCall?.Call.State == CallStates.Down)
                {
                    NavigateToRoot();
                }
            }

            // The selection and information controls are complementary: the selection control is
            // Visible exactly when SelectedCallerIdLookupResult is null, and the information
            // control exactly when it is not.
            if (e.PropertyName == nameof(AsteriskCallManagerPluginAPI.ICall.SelectedCallerIdLookupResult))
            {
                this.EvaluateCallerIdInformationUserControlVisibility();
                this.EvaluateCallerIdSelectionUserControlVisibility();
            }

            // Wrong-contact visibility depends on the result list and the chosen result, so any of
            // these three names re-evaluates it.
            if (e.PropertyName == nameof(AsteriskCallManagerPluginAPI.ICall.SelectedCallerIdLookupResult) ||
                e.PropertyName == nameof(AsteriskCallManagerPluginAPI.ICall.HasUserSelectedCallerId) ||
                e.PropertyName == nameof(AsteriskCallManagerPluginAPI.ICall.CallerIdLookupResults))
            {
                this.EvaluateWrongContactVisibility();
            }
        }

        /// <summary>
        /// Keeps the per-call handler attached to exactly the calls currently in ActiveCalls, and
        /// re-evaluates because the Answer and Merge rules look at every active call. A Reset
        /// notification carries no item lists, so it triggers neither branch.
        /// </summary>
        private void ActiveCalls_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (IAsteriskCall newItem in e.NewItems)
                {
                    newItem.PropertyChanged += ActiveCall_PropertyChanged;

                    // Evaluation runs once per added item; a batch of three new calls re-evaluates
                    // three times.
                    this.EvaluateAllButtonVisibility();
                }
            }

            if (e.OldItems != null)
            {
                foreach (IAsteriskCall oldItem in e.OldItems)
                {
                    oldItem.PropertyChanged -= ActiveCall_PropertyChanged;

                    this.EvaluateAllButtonVisibility();
                }
            }
        }

        /// <summary>
        /// Other active calls matter only through State and IsFeatureCode, the two properties that
        /// the Answer and Merge rules read.
        /// </summary>
        private void ActiveCall_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(AsteriskCallManagerPluginAPI.ICall.State) || e.PropertyName == nameof(AsteriskCallManagerPluginAPI.ICall.IsFeatureCode))
            {
                this.EvaluateAllButtonVisibility();
            }
        }

        /// <summary>
        /// Recomputes every button, IsMuted and both caller-id controls from the current selection
        /// and the active calls. Each rule sets its own property and reads none of the others, so
        /// the order of the calls does not change the result.
        /// </summary>
        private void EvaluateAllButtonVisibility()
        {
            this.EvaluateAnswerButtonVisibility();
            this.EvaluateTransferButtonVisibility();
            this.EvaluateMuteButtonVisibility();
            this.EvaluateEndButtonVisibility();
            this.EvaluateLeaveButtonVisibility();
            this.EvaluateKickButtonVisibility();
            this.EvaluateRedialButtonVisibility();
            this.EvaluateRemoveFromHistoryButtonVisibility();
            this.EvaluateDeclineButtonVisibility();
            this.EvaluateMergeButtonVisibility();
            this.EvaluateIsMuted();
            this.EvaluateWrongContactVisibility();
            this.EvaluateCallerIdSelectionUserControlVisibility();
            this.EvaluateCallerIdInformationUserControlVisibility();
        }

        private void EvaluateCallerIdSelectionUserControlVisibility()
        {
            if (SelectedCall?.Call is ICall call)
            {
                this.CallerIdSelectionUserControlVisibility = call.SelectedCallerIdLookupResult == null ? Visibility.Visible : Visibility.Hidden;
            }
            else
            {
                this.CallerIdSelectionUserControlVisibility = Visibility.Hidden;
            }
        }

        private void EvaluateCallerIdInformationUserControlVisibility()
        {
            if (SelectedCall?.Call is ICall call)
            {
                this.CallerIdInformationUserControlVisibility = call.SelectedCallerIdLookupResult != null ? Visibility.Visible : Visibility.Hidden;
            }
            else
            {
                this.CallerIdInformationUserControlVisibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Matches the concrete ConferenceCaller class, so any other selection, or none, reports
        /// not muted.
        /// </summary>
        private void EvaluateIsMuted()
        {
            if (SelectedCall?.Call is ConferenceCaller conferenceCaller)
            {
                this.IsMuted = conferenceCaller.IsMuted;
            }
            else
            {
                this.IsMuted = false;
            }
        }

        /// <summary>
        /// Answer needs a ringing selection while every active call is Ringing, Down or Hold.
        /// Example: a selected Ringing call with a second call on Hold gives Visible; if the second
        /// call is in any other state, the result is Hidden. A null selection fails the first test,
        /// since its state is null.
        /// </summary>
        private void EvaluateAnswerButtonVisibility()
        {

            if (this.SelectedCall?.Call.State != CallStates.Ringing || !this._amiClient.ActiveCalls.All(o => o.State == CallStates.Ringing || o.State == CallStates.Down || o.State == CallStates.Hold))
            {
                this.AnswerButtonVisibility = Visibility.Hidden;
            }
            else
            {
                this.AnswerButtonVisibility = Visibility.Visible;
            }
        }

        private void EvaluateWrongContactVisibility()
        {
            if (SelectedCall?.Call is ICall call)
            {
                // Shown only when there was a choice and one was made. Three lookup results with
                // one selected gives Visible; a single result, or no selected result, gives
                // Hidden.
                this.WrongContactVisibility = call.CallerIdLookupResults.Count > 1 && call.SelectedCallerIdLookupResult != null ? Visibility.Visible : Visibility.Hidden;
            } else
            {
                this.WrongContactVisibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Merge is offered for a plain Call that is not Down, not Ringing and not a feature code.
        /// It also needs at least two active plain Calls that are not ringing and not feature
        /// codes. Example: two connected Calls count 2, so Visible; one connected and one ringing
        /// count 1, so Hidden. Conference callers never show it.
        /// </summary>
        private void EvaluateMergeButtonVisibility()
        {
            if (SelectedCall?.Call is ConferenceCaller)
            {
                this.MergeButtonVisibility = Visibility.Hidden;
            }
            else
            {
                if (this._amiClient.ActiveCalls.Count(o => o is AsteriskCallManagerPluginAPI.Call s && o.State != CallStates.Ringing && !s.IsFeatureCode) > 1 && SelectedCall?.Call is AsteriskCallManagerPluginAPI.Call { State: not CallStates.Down, IsFeatureCode: false, State: not CallStates.Ringing })
                {
                    this.MergeButtonVisibility = Visibility.Visible;
                }
                else
                {
                    this.MergeButtonVisibility = Visibility.Hidden;
                }
            }
        }

        /// <summary>
        /// Conference callers need admin rights in at least one conference and a state other than
        /// Down. Plain Calls must not be Ringing, must not be Down and must not be a feature code.
        /// Anything else, including no selection, hides the button.
        /// </summary>
        private void EvaluateTransferButtonVisibility()
        {
            if (SelectedCall?.Call is ConferenceCaller conferenceCaller)
            {
                bool showTransferButton = conferenceCaller.ConferenceCalls.Any(o => o.YouAreAdmin);

                if (!showTransferButton || this.SelectedCall?.Call.State == CallStates.Down)
                {
                    this.TransferButtonVisibility = Visibility.Hidden;
                }
                else
                {
                    this.TransferButtonVisibility = Visibility.Visible;
                }
            }
            else if (SelectedCall?.Call is AsteriskCallManagerPluginAPI.Call call)
            {
                if (!call.IsFeatureCode && this.SelectedCall?.Call.State != CallStates.Down && this.SelectedCall?.Call.State != CallStates.Ringing)
                {
                    this.TransferButtonVisibility = Visibility.Visible;
                }
                else
                {
                    this.TransferButtonVisibility = Visibility.Hidden;
                }
            }
            else
            {
                this.TransferButtonVisibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Mute is for conference callers only. It uses the same admin rule as MuteCallCommand and
        /// also requires a state other than Down.
        /// </summary>
        private void EvaluateMuteButtonVisibility()
        {
            if (SelectedCall?.Call is ConferenceCaller conferenceCaller)
            {
                bool showMuteButton = conferenceCaller.ConferenceCalls.Any(o => o.YouAreAdmin);

                if (!showMuteButton || this.SelectedCall?.Call.State == CallStates.Down)
                {
                    this.MuteButtonVisibility = Visibility.Hidden;
                }
                else
                {
                    this.MuteButtonVisibility = Visibility.Visible;
                }
            }
            else
            {
                this.MuteButtonVisibility = Visibility.Hidden;
            }
        }

        private void EvaluateEndButtonVisibility()
        {
            // End is only for a plain, connected call; conference entries use Leave or Kick,
            // ringing calls use Decline, and with no selection there is nothing to end.
            if (SelectedCall?.Call is null || (SelectedCall?.Call is ConferenceCall) || SelectedCall?.Call is ConferenceCaller || this.SelectedCall?.Call.State == CallStates.Down || this.SelectedCall?.Call.State == CallStates.Ringing)
            {
                this.EndButtonVisibility = Visibility.Hidden;
            }
            else
            {
                this.EndButtonVisibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Leave is shown for a conference caller on your own channel that is not Down. A null
        /// channel is passed to IsMyChannel as an empty string.
        /// </summary>
        private void EvaluateLeaveButtonVisibility()
        {
            if (SelectedCall?.Call is ConferenceCaller conferenceCaller)
            {
                if (!this._amiClient.IsMyChannel(conferenceCaller.Channel ?? "") || this.SelectedCall?.Call.State == CallStates.Down)
                {
                    this.LeaveButtonVisibility = Visibility.Hidden;
                }
                else
                {
                    this.LeaveButtonVisibility = Visibility.Visible;
                }
            }
            else
            {
                this.LeaveButtonVisibility = Visibility.Hidden;
            }
        }

        private void EvaluateKickButtonVisibility()
        {
            if (SelectedCall?.Call is ConferenceCaller conferenceCaller)
            {
                bool showKickButton = conferenceCaller.ConferenceCalls.Any(o => o.YouAreAdmin);

                // Kick is the counterpart of Leave: it needs a caller that is not on your own
                // channel, admin rights in at least one conference, and a state other than Down.
                // So for one caller, Leave and Kick are never both Visible.
                if (this._amiClient.IsMyChannel(conferenceCaller.Channel ?? "") || !showKickButton || this.SelectedCall?.Call.State == CallStates.Down)
                {
                    this.KickButtonVisibility = Visibility.Hidden;
                }
                else
                {
                    this.KickButtonVisibility = Visibility.Visible;
                }
            }
            else
            {
                this.KickButtonVisibility = Visibility.Hidden;
            }
        }

        private void EvaluateRedialButtonVisibility()
        {
            // Redial needs a Down, non-conference selection. With no selection, the null state
            // compares unequal to Down, so the button stays Hidden.
            if (SelectedCall?.Call is ConferenceCaller || this.SelectedCall?.Call.State != CallStates.Down)
            {
                this.RedialButtonVisibility = Visibility.Hidden;
            }
            else
            {
                this.RedialButtonVisibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Same rule as Redial, so both buttons show under the same conditions.
        /// </summary>
        private void EvaluateRemoveFromHistoryButtonVisibility()
        {
            if (SelectedCall?.Call is ConferenceCaller || this.SelectedCall?.Call.State != CallStates.Down)
            {
                this.RemoveFromHistoryButtonVisibility = Visibility.Hidden;
            }
            else
            {
                this.RemoveFromHistoryButtonVisibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Decline shows for any ringing selection, conference or not; a null selection gives
        /// Hidden.
        /// </summary>
        private void EvaluateDeclineButtonVisibility()
        {
            this.DeclineButtonVisibility = this.SelectedCall?.Call.State == CallStates.Ringing ? Visibility.Visible : Visibility.Hidden;
        }

        public IACMBasicSettings ACMBasicSettings { get; }

        public IPluginManager PluginManager { get; }

        public IAsteriskCallManagerGUI AsteriskCallManagerGui { get; }

        /// <summary>
        /// Read-only property with a field-style name. It is assigned only in the constructor and
        /// used by the commands and visibility rules.
        /// </summary>
        private IAMIClient _amiClient { get; }

        /// <summary>
        /// Takes effect at the next NavigateToRoot; the current BackButtonVisibility is not changed
        /// here.
        /// </summary>
        public void AlwaysShowBackButton()
        {
            this._alwaysShowBackButton = true;
        }

        /// <summary>
        /// CloseButtonVisibility starts as Visibility.Visible, the enum default, so the close
        /// button shows until this is called. Nothing in this class makes it visible again.
        /// </summary>
        public void HideCloseButton()
        {
            this.CloseButtonVisibility = Visibility.Hidden;
        }

        /// <summary>
        /// This and the layout flags that follow have private setters and change only through
        /// NavigateToRoot, ShowTransferControl, ShowMergeControl and HideCloseButton.
        /// </summary>
        public Visibility BackButtonVisibility
        {
            get
            {
                return _backButtonVisibility;
            }

            private set
            {
                this.SetField(ref this._backButtonVisibility, value);
            }
        }

        public Visibility CloseButtonVisibility
        {
            get
            {
                return _closeButtonVisibility;
            }

            private set
            {
                this.SetField(ref this._closeButtonVisibility, value);
            }
        }

        public Visibility ActionButtonsVisibility
        {
            get
            {
                return _actionButtonsVisibility;
            }

            private set
            {
                this.SetField(ref this._actionButtonsVisibility, value);
            }
        }

        public Visibility MergeControlVisibility
        {
            get
            {
                return _mergeControlVisibility;
            }

            private set
            {
                this.SetField(ref this._mergeControlVisibility, value);
            }
        }

        public Visibility CallerIdSelectionUserControlVisibility
        {
            get
            {
                return _callerIdSelectionUserControlVisibility;
            }

            private set
            {
                this.SetField(ref this._callerIdSelectionUserControlVisibility, value);
            }
        }

        public Visibility TransferControlVisibility
        {
            get
            {
                return _transferControlVisibility;
            }

            private set
            {
                this.SetField(ref this._transferControlVisibility, value);
            }
        }

        public Visibility AddParticipantControlVisibility
        {
            get
            {
                return _addParticipantControlVisibility;
            }

            private set
            {
                this.SetField(ref this._addParticipantControlVisibility, value);
            }
        }

        public Visibility ClientDetailControlVisibility
        {
            get
            {
                return _clientDetailControlVisibility;
            }

            private set
            {
                this.SetField(ref this._clientDetailControlVisibility, value);
            }
        }

        public bool IsOnRoot
        {
            get
            {
                return _isOnRoot;
            }

            private set
            {
                this.SetField(ref this._isOnRoot, value);
            }
        }

        /// <summary>
        /// The button and control visibilities from here on have public setters, but
        /// EvaluateAllButtonVisibility overwrites them on its next run, so outside assignments do
        /// not last.
        /// </summary>
        public Visibility AnswerButtonVisibility
        {
            get
            {
                return _answerButtonVisibility;
            }

            set
            {
                this.SetField(ref this._answerButtonVisibility, value);
            }
        }

        public Visibility TransferButtonVisibility
        {
            get
            {
                return _transferButtonVisibility;
            }

            set
            {
                this.SetField(ref this._transferButtonVisibility, value);
            }
        }

        public Visibility MuteButtonVisibility
        {
            get
            {
                return _muteButtonVisibility;
            }

            set
            {
                this.SetField(ref this._muteButtonVisibility, value);
            }
        }

        public Visibility EndButtonVisibility
        {
            get
            {
                return _endButtonVisibility;
            }

            set
            {
                this.SetField(ref this._endButtonVisibility, value);
            }
        }

        public Visibility LeaveButtonVisibility
        {
            get
            {
                return _leaveButtonVisibility;
            }

            set
            {
                this.SetField(ref this._leaveButtonVisibility, value);
            }
        }

        public Visibility KickButtonVisibility
        {
            get
            {
                return _kickButtonVisibility;
            }

            set
            {
                this.SetField(ref this._kickButtonVisibility, value);
            }
        }

        public Visibility RedialButtonVisibility
        {
            get
            {
                return _redialButtonVisibility;
            }

            set
            {
                this.SetField(ref this._redialButtonVisibility, value);
            }
        }

        public Visibility WrongContactVisibility
        {
            get
            {
                return _wrongContactVisibility;
            }

            set
            {
                this.SetField(ref this._wrongContactVisibility, value);
            }
        }

        public Visibility RemoveFromHistoryButtonVisibility
        {
            get
            {
                return _removeFromHistoryButtonVisibility;
            }

            set
            {
                this.SetField(ref this._removeFromHistoryButtonVisibility, value);
            }
        }

        public Visibility DeclineButtonVisibility
        {
            get
            {
                return _declineButtonVisibility;
            }

            set
            {
                this.SetField(ref this._declineButtonVisibility, value);
            }
        }

        public Visibility MergeButtonVisibility
        {
            get
            {
                return _mergeButtonVisibility;
            }

            set
            {
                this.SetField(ref this._mergeButtonVisibility, value);
            }
        }

        public Visibility CallerIdInformationUserControlVisibility
        {
            get
            {
                return _callerIdInformationUserControlVisibility;
            }

            set
            {
                this.SetField(ref this._callerIdInformationUserControlVisibility, value);
            }
        }

        /// <summary>
        /// Mirrors the selected ConferenceCaller's IsMuted for display. MuteCallCommand decides the
        /// toggle from the caller itself, not from this value.
        /// </summary>
        public bool IsMuted
        {
            get
            {
                return _isMuted;
            }

            set
            {
                this.SetField(ref this._isMuted, value);
            }
        }
    }
}
