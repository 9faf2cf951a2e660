/*
 * Drives the main call tab area: it mirrors the engine's active calls and the call history as
 * view-model collections, keeps one selected call, and switches between the active-calls tab
 * (index 0) and the history tab (index 1). Loaded wires up engine and collection events, and
 * Unloaded removes them, so the two must be called in pairs. Handlers for added calls, state
 * changes, removed calls, participants leaving and disconnects mostly end by setting SelectedCall.
 * Its setter marks the matching rows, gives the call to either the plain or the conference detail
 * view, and tells the plugin manager. The call added, call removed and disconnect handlers first
 * re-invoke themselves on the UI dispatcher.
 */
using AsteriskCallManager.Commands;
using AsteriskCallManager.Events;
using AsteriskCallManager.PluginManager;
using AsteriskCallManagerPluginAPI;
using AsteriskCallManagerPluginAPI.Commands;
using AsteriskCallManagerPluginAPI.Events;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Unity;

namespace AsteriskCallManager
{
    public class MainTabControlViewModel : ObservableObject
    {
        /// <summary>
        /// Detail views for a plain call and for a conference call; the SelectedCall setter gives
        /// the selection to one and null to the other, so only one of them shows a call.
        /// </summary>
        private CallDetailControlViewModel _callDetailControlViewModel;
        private ConferenceCallDetailControlViewModel _conferenceCallDetailControlViewModel;

        private int _activeTabIndex;
        private ICallViewModel _selectedCall;

        private bool _isTransferOpen;

        public DelegateCommand ClearHistoryCommand { get; private set; }

        public ObservableCollection<ICallViewModel> ActiveCalls { get; private set; }

        public ObservableCollection<CallHistoryControlViewModel> CallHistory { get; private set; }

        public MainTabControlViewModel(IAMIClient amiClient, IACMBasicSettings acmBasicSettings,
            ICallHistoryManager callHistoryManager, IPluginManager pluginManager, IAsteriskCallManagerGUI asteriskCallManagerGui, IUnityContainer unityContainer)
        {
            AMIClient = amiClient;
            this.ACMBasicSettings = acmBasicSettings;
            this.PluginManager = pluginManager;
            this.AsteriskCallManagerGui = asteriskCallManagerGui;
            // History rows are built from the history manager's calls, and each new row starts
            // selected when it wraps the currently selected call, so rows added later agree with
            // the selection.
            this.CallHistory = new MappedObservableCollection<IAsteriskCall, CallHistoryControlViewModel>(
                    o => new CallHistoryControlViewModel(o) { IsSelected = o == SelectedCall?.Call },
                    callHistoryManager.CallHistory)
                    .TargetCollection;

            this.ActiveCalls = new MappedObservableCollection<IAsteriskCall, ICallViewModel>(
                o => {
                    // Conference calls get a conference row, whose participant rows
                    // UpdateSelectedChildren also marks; every other call gets a plain call row.
                    if (o is IConferenceCall conferenceCall)
                        return new ConfCallControlViewModel(conferenceCall) { IsSelected = conferenceCall == SelectedCall?.Call };
                    return new CallControlViewModel(o) { IsSelected = o == SelectedCall?.Call };
                },
                this.AMIClient.ActiveCalls)
                .TargetCollection;

            _conferenceCallDetailControlViewModel = unityContainer.Resolve<ConferenceCallDetailControlViewModel>();
            // Closing either detail view clears the selection, which in turn empties both detail
            // views and removes every row highlight.
            _conferenceCallDetailControlViewModel.CloseCommand = new DelegateCommand(() => SelectedCall = null);
            // Removes only the one call passed as parameter from history; a null parameter does
            // nothing.
            _conferenceCallDetailControlViewModel.RemoveFromCallHistoryCommand = new DelegateParameterCommand<IAsteriskCall>(async (call) => 
            {
                if (call != null)
                    await callHistoryManager.RemoveItems(new IAsteriskCall[] { call });
            });

            _callDetailControlViewModel = unityContainer.Resolve<CallDetailControlViewModel>();
            _callDetailControlViewModel.CloseCommand = new DelegateCommand(() => SelectedCall = null);
            _callDetailControlViewModel.RemoveFromCallHistoryCommand = new DelegateParameterCommand<IAsteriskCall>(async (call) => 
            {
                if (call != null)
                    await callHistoryManager.RemoveItems(new IAsteriskCall[] { call });
            });
            
            ClearHistoryCommand = new DelegateCommand(async () => await callHistoryManager.ClearAll());
        }

        /// <summary>
        /// Keeps the selection valid when history changes. On a Reset the selection survives only
        /// if it is still an active call. Otherwise each removed row is checked, and the selection
        /// is cleared if that row wrapped the selected call.
        /// </summary>
        private void CallHistory_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Reset)
            {
                if (this.SelectedCall != null)
                {
                    if (!ActiveCalls.Any(o => o.Call == this.SelectedCall.Call))
                    {
                        this.SelectedCall = null;
                    }
                }
            }
            else
            {
                // Add events carry no OldItems; the empty list turns them into a no-op.
                foreach (CallHistoryControlViewModel item in e.OldItems ?? new System.Collections.Generic.List<CallHistoryControlViewModel>())
                {
                    if (item.Call == SelectedCall?.Call)
                    {
                        this.SelectedCall = null;
                    }
                }
            }
        }

        public CallDetailControlViewModel CallDetailControlViewModel
        {
            get { return _callDetailControlViewModel; }
            set { this.SetField(ref _callDetailControlViewModel, value); }
        }
        
        public ConferenceCallDetailControlViewModel ConferenceCallDetailControlViewModel
        {
            get { return _conferenceCallDetailControlViewModel; }
            set { this.SetField(ref _conferenceCallDetailControlViewModel, value); }
        }

        #region Handlers

        /// <summary>
        /// Attaches per-call handlers to calls entering the active list and detaches them from
        /// calls leaving it. The handlers are the call's PropertyChanged, for state changes, and
        /// for conference calls the participant list, so a participant who leaves drops the
        /// selection. Loaded and Unloaded also call this with a synthetic Add or Remove of the
        /// whole current list.
        /// </summary>
        private void ActiveCalls_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
                foreach (IAsteriskCall call in e.NewItems)
                {
                    if (call is ConferenceCall conferenceCall)
                        conferenceCall.Participants.CollectionChanged += ConfCallers_CollectionChanged;
                    call.PropertyChanged += activeCall_PropertyChanged;
                }

            if (e.OldItems != null)
                foreach (IAsteriskCall call in e.OldItems)
                {
                    if (call is ConferenceCall conferenceCall)
                        conferenceCall.Participants.CollectionChanged -= ConfCallers_CollectionChanged;
                    call.PropertyChanged -= activeCall_PropertyChanged;
                }
        }

        /// <summary>
        /// When an active call reaches the Up state, its row becomes the selection; if no row maps
        /// to that call, FirstOrDefault yields null and the selection is cleared.
        /// </summary>
        private void activeCall_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "State")
            {
                if (sender is IAsteriskCall call && call.State == CallStates.Up)
                {
                    SelectedCall = ActiveCalls.FirstOrDefault(o => o.Call == call);
                }
            }
        }

        /// <summary>
        /// The ActiveCalls handler is attached before the synthetic Add so that no call is missed.
        /// History changes are watched before PopulateCalls may change the selection. The history
        /// tab is chosen only when no call is active, and then its first row, or null, is selected.
        /// </summary>
        public void Loaded()
        {
            this.AMIClient.OnDisconnected += Client_OnDisconnected;
            this.AMIClient.OnAuthenticated += Client_OnAuthenticated;
            this.AMIClient.OnCallAdded += Client_OnCallAdded;
            this.AMIClient.OnCallRemoved += Client_OnCallRemoved;
            this.AMIClient.ActiveCalls.CollectionChanged += ActiveCalls_CollectionChanged;
            // Calls already active get the same handlers as calls added later.
            ActiveCalls_CollectionChanged(this, new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Add, this.AMIClient.ActiveCalls.ToList()));
            this.CallHistory.CollectionChanged += CallHistory_CollectionChanged;
            // Replays an added event for every call the client knows, which brings up the active
            // tab and selects a call; the check below falls back to history when nothing is
            // active.
            this.PopulateCalls();
            if (this.AMIClient.ActiveCalls.Count == 0)
            {
                ActivateCallHistoryTab();
                SelectedCall = CallHistory.FirstOrDefault();
            }
        }

        /// <summary>
        /// Reverses Loaded; the synthetic Remove of the current list detaches the handlers from
        /// calls that are still active.
        /// </summary>
        public void Unloaded()
        {
            this.AMIClient.OnDisconnected -= Client_OnDisconnected;
            this.AMIClient.OnAuthenticated -= Client_OnAuthenticated;
            this.AMIClient.OnCallAdded -= Client_OnCallAdded;
            this.AMIClient.OnCallRemoved -= Client_OnCallRemoved;
            this.AMIClient.ActiveCalls.CollectionChanged -= ActiveCalls_CollectionChanged;
            ActiveCalls_CollectionChanged(this, new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Remove, this.AMIClient.ActiveCalls.ToList()));
            this.CallHistory.CollectionChanged -= CallHistory_CollectionChanged;
        }

        /// <summary>
        /// 0 is the active-calls tab and 1 the history tab, as set by the two Activate methods.
        /// </summary>
        public int ActiveTabIndex
        {
            get { return _activeTabIndex; }
            set { this.SetField(ref _activeTabIndex, value); }
        }

        /// <summary>
        /// Setting any value, null included, closes the transfer panel, re-marks every row, routes
        /// the call to one detail view and reports the focused call to the plugin manager. Example:
        /// selecting a conference row sends it to the conference detail view and null to the plain
        /// one, and selecting a plain call does the reverse.
        /// </summary>
        public ICallViewModel SelectedCall
        {
            get { return _selectedCall; }
            set
            {
                this.SetField(ref _selectedCall, value);
                IsTransferOpen = false;
                UpdateSelectedChildren(value?.Call);
                if (SelectedCall?.Call is ConferenceCall)
                {
                    ConferenceCallDetailControlViewModel.SelectedCall = SelectedCall;
                    this.CallDetailControlViewModel.SelectedCall = null;
                }
                else
                {
                    this.CallDetailControlViewModel.SelectedCall = SelectedCall;
                    this.ConferenceCallDetailControlViewModel.SelectedCall = null;
                }

                PluginManager.FocusedObjectChanged(SelectedCall?.Call);
            }
        }

        public bool IsTransferOpen
        {
            get { return _isTransferOpen; }
            set { this.SetField(ref _isTransferOpen, value); }
        }

        private IAMIClient AMIClient { get; set; }
        public IACMBasicSettings ACMBasicSettings { get; }
        public IPluginManager PluginManager { get; }
        public IAsteriskCallManagerGUI AsteriskCallManagerGui { get; }
        #endregion

        #region public methods

        /// <summary>
        /// Sets IsSelected on every active row, every conference participant row and every history
        /// row, true only where the row's call is the selected one, so the same call can be
        /// highlighted in both lists.
        /// </summary>
        void UpdateSelectedChildren(IAsteriskCall selectedCall)
        {
            foreach (ICallViewModel call in this.ActiveCalls)
            {
                call.IsSelected = call.Call == selectedCall;
                if (call is ConfCallControlViewModel confCallViewModel)
                {
                    foreach (ConfCallerControlViewModel caller in confCallViewModel.ConferenceCallerViewModels)
                    {
                        caller.IsSelected = caller.Call == selectedCall;
                    }
                }
            }

            foreach (CallHistoryControlViewModel call in this.CallHistory)
            {
                call.IsSelected = call.Call == selectedCall;
            }
        }

        public void HandleCallSelected(object sender, SelectedCallEventArgs args)
        {
            this.SelectedCall = args.CallViewModel;
        }

        /// <summary>
        /// Iterates Calls rather than ActiveCalls, over a ToList snapshot, so changes made during
        /// the loop don't disturb the enumeration.
        /// </summary>
        private void PopulateCalls()
        {
            this.AMIClient.Calls.ToList().ForEach(o => Client_OnCallAdded(this, new CallEventArgs(o)));
        }
        #endregion

        #region private methods

        /// <summary>
        /// Happens when a new call is added, and for each existing call
        /// when the calls are populated on load or login
        /// </summary>
        private void Client_OnCallAdded(object sender, CallEventArgs e)
        {
            // Engine events may come from a background thread; the bound collections and the
            // selection are changed on the UI thread.
            if (Application.Current?.Dispatcher.CheckAccess() == false)
            {
                Application.Current.Dispatcher.Invoke(() => Client_OnCallAdded(sender, e));
                return;
            }
            // A new call always brings up the active tab. It takes the selection only when the
            // current one is not an active call, such as nothing or a history row; an active call
            // that is already selected keeps focus when a second call arrives.
            var call = e.Call;
            ActivateActiveCallsTab();
            if (!ActiveCalls.Any(a => a.Call == this.SelectedCall?.Call))
            {
                SelectedCall = ActiveCalls.First(vm => vm.Call == call);
            }
        }

        /// <summary>
        /// Clears the selection when the selected participant leaves a conference; events with null
        /// OldItems are ignored.
        /// </summary>
        private void ConfCallers_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems?.OfType<IConferenceCaller>().Any(o => o == this.SelectedCall?.Call) == true)
            {
                SelectedCall = null;
            }
        }

        /// <summary>
        /// Makes the tabindex of the main toolbox the callinfo tab
        /// </summary>
        private void ActivateActiveCallsTab()
        {
            ActiveTabIndex = 0;
        }

        private void ActivateCallHistoryTab()
        {
            ActiveTabIndex = 1;
        }
        #endregion

        /// <summary>
        /// When the active tab is chosen, its first row is selected, or null when there are none;
        /// the history tab leaves the selection as it is.
        /// </summary>
        public void CallTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            switch (ActiveTabIndex)
            {
                case 0:
                    this.SelectedCall = this.ActiveCalls.FirstOrDefault();
                    break;
            }
        }

        /// <summary>
        /// An ignored call moves the selection to the first active row, or clears it and shows
        /// history when none remain. Otherwise history is shown when nothing is active and either
        /// nothing is selected or the selected call is Down. If the selected call is Down but
        /// others remain, the first remaining row is selected. A selection that isn't Down is left
        /// alone.
        /// </summary>
        private void Client_OnCallRemoved(object sender, CallEventArgs e)
        {
            if (Application.Current?.Dispatcher.CheckAccess() == false)
            {
                Application.Current.Dispatcher.Invoke(() => Client_OnCallRemoved(sender, e));
                return;
            }
            if (e.Call.CallIgnored)
            {
                var call = ActiveCalls.FirstOrDefault();
                if (call == null)
                    ActivateCallHistoryTab();
                SelectedCall = call;
                return;
            }

            if (SelectedCall == null)
            {
                //No calls active and selected, show call history tab
                if (ActiveCalls.Any() == false)
                {
                    ActivateCallHistoryTab();
                    return;
                }

            }
            else if (SelectedCall.Call.State == CallStates.Down)
            {
                if (ActiveCalls.Any() == false)
                {
                    //No active calls remaining
                    ActivateCallHistoryTab();
                    return;
                }
                else
                {
                    //Force selection of next call if selected call is already down
                    SelectedCall = ActiveCalls.First();
                }
            }
        }

        /// <summary>
        /// A lost connection clears the selection, which also empties both detail views.
        /// </summary>
        private void Client_OnDisconnected(object sender, AsteriskCallManagerPluginAPI.Events.OnDisconnectedEventArgs args)
        {
            if (Application.Current?.Dispatcher.CheckAccess() == false)
            {
                Application.Current.Dispatcher.Invoke(() => Client_OnDisconnected(sender, args));
                return;
            }
            this.SelectedCall = null;
        }

        /// <summary>
        /// After authentication the known calls are replayed; each replay moves itself to the UI
        /// thread inside Client_OnCallAdded.
        /// </summary>
        private void Client_OnAuthenticated(object sender, AsteriskCallManagerPluginAPI.Events.OnAuthenticatedEventArgs args)
        {
            this.PopulateCalls();
        }
    }
}
