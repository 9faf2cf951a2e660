/*
 * View models for the main window of an Asterisk call manager, bound to WPF views through commands
 * and change-notifying properties. ACMMainWindowViewModel wires its commands to the AMI client,
 * phone manager, call history and updater. It attaches change handlers in Loaded and detaches them
 * in Unloaded, so command enablement refreshes only while the window is loaded.
 * AutoRetryConnectUserControlViewModel listens to the client's authenticated and disconnected
 * events. After a disconnect the user did not request, it retries the last authenticated phone
 * every 15 seconds until connected or cancelled. The connecting and phone-selector view models
 * cancel a pending connect, and map stored phones to per-phone view models and open the add-phone
 * dialog.
 */
using AsteriskCallManagerPluginAPI;
using AsteriskCallManagerPluginAPI.Events;
using AsteriskCallManager.Updater;
using AsteriskCallManager.Commands;
using Newtonsoft.Json;
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using System.Text.Json;
using AsteriskCallManagerPluginAPI.Commands;
using Unity;
using Unity.Resolution;

namespace AsteriskCallManager.MainWindow
{
    /// <summary>
    /// Main window view model: holds the injected services and child view models, and defines every
    /// toolbar and menu command. Commands with a CanExecute are refreshed by the event handlers
    /// below, so they stay current only between Loaded and Unloaded.
    /// </summary>
    public class ACMMainWindowViewModel : ObservableObject
    {

        /// <summary>
        /// An implementation of IAMIClient
        /// This gives us access to all methods provided by the IAMIClient
        /// Will be how we interact with the connection to Asterisk
        /// </summary>
        public IAMIClient AMIClient { get; set; }

        /// <summary>
        /// An implementation of IPhoneManager
        /// This gives us access to the corresponding 
        /// methods and properties provided
        /// </summary>
        public IPhoneManager PhoneManager { get; set; }

        /// <summary>
        /// An implementation of IACMBasicSettings
        /// This is what manages our settings within the ACM application
        /// </summary>
        public IACMBasicSettings ACMBasicSettings { get; set; }

        /// <summary>
        /// Used both to resolve child view models and to BuildUp controls that XAML created in the
        /// options window.
        /// </summary>
        public IUnityContainer UnityContainer { get; set; }

        /// <summary>
        /// Creates the dialog windows and shows the dockable toolbar and plugin manager.
        /// </summary>
        public IWindowManager WindowManager { get; set; }

        /// <summary>
        /// Its CallHistory count decides whether ClearCallHistoryCommand is enabled.
        /// </summary>
        public ICallHistoryManager CallHistoryManager { get; }

        public INotificationManager NotificationManager { get; }

        /// <summary>
        /// IsUpdateAvailable decides whether CheckForUpdateCommand checks for an update or offers
        /// to install one.
        /// </summary>
        public IApplicationUpdater ApplicationUpdater { get; }

        /// <summary>
        /// The control that will be placed within our center ContentControl
        /// which will have a CallDetailControl sub control
        /// Includes all elements related to Call messages/options
        /// </summary>
        public MainTabControlViewModel MainTabControlViewModel { get; set; }

        /// <summary>
        /// The user control to show when we're connecting to the server
        /// </summary>
        public ConnectingUserControlViewModel ConnectingUserControlViewModel { get; set; }

        /// <summary>
        /// The user control that will handle auto retry connections
        /// </summary>
        public AutoRetryConnectUserControlViewModel AutoRetryConnectUserControlViewModel { get; set; }

        /// <summary>
        /// Control shown when searching in popup mode
        /// </summary>
        public PopupSearchUserControlViewModel PopupSearchUserControlViewModel { get; }

        /// <summary>
        /// Click to play/pause
        /// </summary>
        public QueuePauseButtonViewModel QueuePauseButtonViewModel { get; }

        /// <summary>
        /// Built directly rather than resolved, with the same client and phone manager this view
        /// model received.
        /// </summary>
        public QueueLoginButtonViewModel QueueLoginButtonViewModel { get; }

        public DelegateCommand CallVoiceMailCommand { get; private set; }

        public DelegateCommand ClearCallHistoryCommand { get; private set; }

        public DelegateParameterCommand<Window> MinimizeCommand { get; private set; }

        public DelegateParameterCommand<Window> MaximizeCommand { get; private set; }

        public DelegateParameterCommand<Window> CheckForUpdateCommand { get; private set; }

        public DelegateCommand ConnectCommand { get; private set; }

        public DelegateCommand DisconnectCommand { get; private set; }

        public DelegateParameterCommand<Window> ExitCommand { get; private set; }

        public DelegateCommand OpenRolodexToolbarCommand { get; private set; }

        public DelegateParameterCommand<Window> OpenPluginManagerWindowCommand { get; private set; }

        public DelegateParameterCommand<Window> OpenManageServersWindowCommand { get; private set; }

        public DelegateParameterCommand<Window> OpenAboutWindowCommand { get; private set; }

        public DelegateParameterCommand<Window> OpenOptionsWindowCommand { get; private set; }

        /// <summary>
        /// True until the first Loaded; keeps notification registration and auto-connect to a
        /// single run.
        /// </summary>
        private bool _initialLoad = true;

        /// <summary>
        /// Visible only while CheckForUpdateCommand is running; backs
        /// CheckingForUpdateTextVisibility.
        /// </summary>
        private Visibility _checkingForUpdateTextVisibility = Visibility.Collapsed;

        /// <summary>
        /// Stores the services first, because the command lambdas built below read AMIClient,
        /// WindowManager and the others when they later run.
        /// </summary>
        public ACMMainWindowViewModel(IAMIClient amiClient, IPhoneManager phoneManager, IACMBasicSettings acmBasicSettings,
            IUnityContainer unityContainer, IWindowManager windowManager, ICallHistoryManager callHistoryManager,
            INotificationManager notificationManager, IApplicationUpdater applicationUpdater)
        {
            AMIClient = amiClient;
            WindowManager = windowManager;
            CallHistoryManager = callHistoryManager;
            NotificationManager = notificationManager;
            ApplicationUpdater = applicationUpdater;
            PhoneManager = phoneManager;
            ACMBasicSettings = acmBasicSettings;

            UnityContainer = unityContainer;

            MainTabControlViewModel = unityContainer.Resolve<MainTabControlViewModel>();
            ConnectingUserControlViewModel = unityContainer.Resolve<ConnectingUserControlViewModel>();
            AutoRetryConnectUserControlViewModel = unityContainer.Resolve<AutoRetryConnectUserControlViewModel>();
            // Built with new, unlike the three view models above that come from the container.
            QueuePauseButtonViewModel = new QueuePauseButtonViewModel(amiClient, windowManager);
            QueueLoginButtonViewModel = new QueueLoginButtonViewModel(amiClient, phoneManager);

            CallVoiceMailCommand = new DelegateCommand(() =>
            {
                // Enabled only when no active call is the voicemail call (caller ID "*97" or a
                // title containing "voicemail"), every ordinary call is on hold, and no conference
                // call is present.
                return !this.AMIClient.ActiveCalls.OfType<ICall>()
                .Any(c => c.CallerIdNum == "*97" || c.Title.ToLower().Contains("voicemail") || c.State != CallStates.Hold)
                && !this.AMIClient.ActiveCalls.OfType<IConferenceCall>()
                .Any(c => c != null);
            }, async () =>
            {
                // Its CanExecute is re-evaluated by ActiveCalls_CollectionChanged and
                // ActiveCall_PropertyChanged, which are the only places that raise it.
                await this.AMIClient.CallVoiceMailAsync();
            });

            // Resolve each user control from the container, Unity will inject their dependencies for us
            PopupSearchUserControlViewModel = unityContainer.Resolve<PopupSearchUserControlViewModel>();

            // Enabled only while the history holds at least one entry;
            // CallHistory_CollectionChanged refreshes this after a clear or a new entry.
            ClearCallHistoryCommand = new DelegateCommand(() => callHistoryManager.CallHistory.Count > 0,
                () =>
                {
                    callHistoryManager.ClearAll();
                });

            // The optional Window argument becomes the dialog owner, so the About window opens
            // over the window that sent the command.
            OpenAboutWindowCommand = new DelegateParameterCommand<Window>((window) =>
            {
                AboutWindow aboutWindow = WindowManager.CreateWindow<AboutWindow>();
                if (window != null)
                {
                    aboutWindow.Owner = window;
                }
                aboutWindow.ShowDialog();
                aboutWindow.Activate();
            });

            // Servers can be managed only while disconnected and while the phone manager does not
            // block adding; AMIClient_PropertyChanged refreshes this when connection state
            // changes.
            OpenManageServersWindowCommand = new DelegateParameterCommand<Window>((window) =>
            {
                return !amiClient.IsConnected && !phoneManager.PreventAdding;
            }, (window) =>
            {
                ServersManagerWindow serverManagerWindow = WindowManager.CreateWindow<ServersManagerWindow>();
                if (window != null)
                {
                    serverManagerWindow.Owner = window;
                }
                serverManagerWindow.ShowDialog();
                serverManagerWindow.Activate();
            });

            OpenOptionsWindowCommand = new DelegateParameterCommand<Window>((window) =>
            {
                OptionsWindow optionsWindow = WindowManager.CreateWindow<OptionsWindow>();
                // The two settings controls are instantiated by the window's XAML, not by Unity,
                // so they are found by name.
                var basicSettingsUserControl = optionsWindow.FindName("AcmBasicSettingsUserControl");
                // BuildUp injects the container's dependencies into the existing instance; it runs
                // before ShowDialog so the controls have their settings services when the dialog
                // first renders.
                unityContainer.BuildUp(typeof(ACMBasicSettingsUserControl), basicSettingsUserControl);
                var toolbarOptionsUserControl = optionsWindow.FindName("RolodexToolbarOptionsUserControl");
                unityContainer.BuildUp(typeof(RolodexToolbarOptionsUserControl), toolbarOptionsUserControl);

                if (window != null)
                {
                    optionsWindow.Owner = window;
                }
                optionsWindow.ShowDialog();
                optionsWindow.Activate();
            });

            // Connects to the phone marked AutoConnect, else the first phone.
            ConnectCommand = new DelegateCommand(() => !amiClient.IsConnected && !amiClient.IsConnecting && phoneManager.Phones.Any(),
                async () => await ConnectAsync(phoneManager.Phones.FirstOrDefault(o => o.AutoConnect) ?? phoneManager.Phones.First()));

            // Closing the main window asks for confirmation and shuts down (App.AcmMainWindow_Closing).
            ExitCommand = new DelegateParameterCommand<Window>(window => window?.Close());

            // Enabled only while connected.
            DisconnectCommand = new DelegateCommand(() => amiClient.IsConnected,
                () =>
                {
                    amiClient.Disconnect();
                });

            // Has no CanExecute, so it is always available.
            OpenRolodexToolbarCommand = new DelegateCommand(() => windowManager.ShowDockableToolbar());

            OpenPluginManagerWindowCommand = new DelegateParameterCommand<Window>((w) =>
            {
                windowManager.ShowPluginManagerWindow(w);
            });

            MinimizeCommand = new DelegateParameterCommand<Window>((window) =>
            {
                if (window != null)
                {
                    window.WindowState = WindowState.Minimized;
                }
            });
            MaximizeCommand = new DelegateParameterCommand<Window>((window) =>
            {
                if (window != null)
                {
                    // Normal becomes Maximized; any other state, Maximized or Minimized, becomes
                    // Normal.
                    window.WindowState = window.WindowState == WindowState.Normal ?
                        WindowState.Maximized : WindowState.Normal;
                }
            });

            // Runs one of two branches. If no update is known, it checks, passing true. If an
            // update is known and a window was given, it asks for confirmation and installs. The
            // "checking" text stays visible across the awaits in either branch.
            CheckForUpdateCommand = new DelegateParameterCommand<Window>(async (window) =>
            {
                CheckingForUpdateTextVisibility = Visibility.Visible;
                if (!applicationUpdater.IsUpdateAvailable)
                {
                    // The returned value is discarded; a later invocation reaches the install
                    // branch only once IsUpdateAvailable reports true.
                    _ = await applicationUpdater.CheckForUpdateAsync(true);
                }
                else if (window != null)
                {
                    var result = CallManagerMessageBoxWindow.Show("Are you sure you want to update? This will restart the application.", "Update Asterisk Call Manager?",
                    MessageBoxButton.YesNo);
                    if (result == MessageBoxResult.Yes)
                    {
                        await applicationUpdater.InstallUpdate();
                    }
                }
                CheckingForUpdateTextVisibility = Visibility.Collapsed;
            });
        }

        /// <summary>
        /// Read-only to the view; only CheckForUpdateCommand changes it.
        /// </summary>
        public Visibility CheckingForUpdateTextVisibility
        {
            get => _checkingForUpdateTextVisibility;
            private set => SetField(ref _checkingForUpdateTextVisibility, value);
        }

        /// <summary>
        /// Sets MainTabControlViewModel.IsTransferOpen to false each time this is called.
        /// </summary>
        public void OnDeactivated()
        {
            MainTabControlViewModel.IsTransferOpen = false;
        }

        /// <summary>
        /// Runs on every Loaded event, which WPF can raise more than once (for example after the
        /// window is re-parented). The handlers that Unloaded detaches are attached each time,
        /// once; the _initialLoad flag keeps the container registration and auto-connect to the
        /// first time only.
        /// </summary>
        public async void Loaded(object sender, RoutedEventArgs _e)
        {
            // The sender must be an ACMMainWindow, since NotificationContainer is read from it
            // below; any other sender makes the cast throw.
            var mainWindow = (ACMMainWindow)sender;

            // Each is detached first, so a Loaded without an Unloaded in between does not attach
            // it twice.
            this.AMIClient.PropertyChanged -= AMIClient_PropertyChanged;
            this.AMIClient.PropertyChanged += AMIClient_PropertyChanged;
            this.AMIClient.ActiveCalls.CollectionChanged -= ActiveCalls_CollectionChanged;
            this.AMIClient.ActiveCalls.CollectionChanged += ActiveCalls_CollectionChanged;
            this.CallHistoryManager.CallHistory.CollectionChanged -= CallHistory_CollectionChanged;
            this.CallHistoryManager.CallHistory.CollectionChanged += CallHistory_CollectionChanged;

            if (_initialLoad)
            {
                // Cleared before the awaited connect, so a second Loaded arriving while that
                // connect is pending does not start another.
                _initialLoad = false;
                // The window's container is registered with the notification manager only on the
                // first load.
                NotificationManager.RegisterNotificationContainer(mainWindow.NotificationContainer);

                // Connects only to a phone flagged AutoConnect. Unlike ConnectCommand there is no
                // fallback to the first phone, so with no flagged phone nothing happens.
                if (PhoneManager.Phones.FirstOrDefault(o => o.AutoConnect) is Phone phone)
                {
                    await ConnectAsync(phone);
                }
            }
        }

        /// <summary>
        /// Shared by ConnectCommand and the auto-connect in Loaded. A failed result is reported in
        /// a message box instead of being returned, so callers await only completion.
        /// </summary>
        private async Task ConnectAsync(Phone phone)
        {
            var connectResult = await AMIClient.ConnectAsync(phone);
            if (connectResult.HasError)
            {
                _ = CallManagerMessageBoxWindow.Show(connectResult.Message, "Connection error", MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// Re-evaluates whether the history can be cleared whenever entries are added or removed.
        /// </summary>
        private void CallHistory_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            ClearCallHistoryCommand.RaiseCanExecuteChanged();
        }

        private void AMIClient_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only these two properties feed the CanExecute of the commands refreshed below; other
            // client changes are ignored.
            if (e.PropertyName == nameof(AMIClient.IsConnected) || e.PropertyName == nameof(AMIClient.IsConnecting))
            {
                // The client may raise PropertyChanged off the UI thread. Invoke runs the refresh
                // synchronously on the dispatcher, so the raising thread waits until every command
                // has been re-evaluated.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    ConnectCommand.RaiseCanExecuteChanged();
                    DisconnectCommand.RaiseCanExecuteChanged();
                    OpenManageServersWindowCommand.RaiseCanExecuteChanged();
                    // App.CallCommand's CanExecute reads IsConnected.
                    CommandManager.InvalidateRequerySuggested();
                });
            }
        }

        /// <summary>
        /// Detaches the same three handlers Loaded attaches, so between Unloaded and the next
        /// Loaded no command is refreshed by client or history changes.
        /// </summary>
        public void Unloaded()
        {
            this.AMIClient.PropertyChanged -= AMIClient_PropertyChanged;
            this.AMIClient.ActiveCalls.CollectionChanged -= ActiveCalls_CollectionChanged;
            this.CallHistoryManager.CallHistory.CollectionChanged -= CallHistory_CollectionChanged;
            // Undoes the handlers attached in Loaded; the next Loaded attaches them again.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Each added call gets a PropertyChanged handler so a later change to its title, caller ID
        /// or state refreshes the voicemail command. Each removed call loses that handler. Items
        /// are cast to IAsteriskCall, so every item in the collection must implement it.
        /// </summary>
        private void ActiveCalls_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (IAsteriskCall item in e.NewItems)
                {
                    item.PropertyChanged += ActiveCall_PropertyChanged;
                }
            }
            // Raised before removed items are unhooked; the order does not matter because
            // CanExecute reads ActiveCalls afresh.
            CallVoiceMailCommand.RaiseCanExecuteChanged();

            if (e.OldItems == null)
            {
                return;
            }

            foreach (IAsteriskCall item in e.OldItems)
            {
                item.PropertyChanged -= ActiveCall_PropertyChanged;
            }
        }

        /// <summary>
        /// Reacts only to the three properties read by CallVoiceMailCommand's CanExecute; any other
        /// property change is ignored.
        /// </summary>
        private void ActiveCall_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(ICall.Title):
                case nameof(ICall.CallerIdNum):
                case nameof(IAsteriskCall.State):
                    CallVoiceMailCommand.RaiseCanExecuteChanged();
                    break;
                default:
                    break;
            }
        }
    }
    /// <summary>
    /// Shows a retry panel after an unrequested disconnect and retries the last authenticated phone
    /// until connected, cancelled or authenticated by other means.
    /// </summary>
    public class AutoRetryConnectUserControlViewModel : ObservableObject
    {
        /// <summary>
        /// Set on each authentication; while null, TryConnectAsync does nothing, so a disconnect
        /// before any successful login just waits with the panel shown.
        /// </summary>
        private Phone _lastPhoneUsed;

        private Visibility _visibility;
        public IAMIClient AMIClient { get; set; }
        public Visibility Visibility
        {
            get => _visibility;
            set => SetField(ref _visibility, value);
        }

        private string _errorText;
        public string ErrorText
        {
            get => _errorText;
            set => SetField(ref _errorText, value);
        }

        public DelegateCommand CancelCommand { get; }

        public DelegateCommand TryAgainCommand { get; }

        /// <summary>
        /// Replaced at the start of each retry loop and cancelled by CancelCommand or by
        /// authentication. The initial instance lets Cancel run before any disconnect has happened.
        /// </summary>
        private System.Threading.CancellationTokenSource _autoRetryCts = new();

        public AutoRetryConnectUserControlViewModel(IAMIClient amiClient)
        {
            // Hidden until an unrequested disconnect.
            Visibility = Visibility.Collapsed;
            ErrorText = "";
            AMIClient = amiClient;
            // Both handlers are subscribed in the constructor, for as long as this instance lives.
            AMIClient.OnAuthenticated += client_OnAuthenticated;
            AMIClient.OnDisconnected += client_OnDisconnected;

            CancelCommand = new DelegateCommand(() => true,
                () =>
                {
                    // Cancelling ends the pending 15-second delay and breaks the loop. If an
                    // attempt is in progress, that attempt finishes, and the next Task.Delay then
                    // throws at once because the token is already cancelled.
                    _autoRetryCts.Cancel();
                    Visibility = Visibility.Collapsed;
                });

            // Tries at once instead of waiting for the next 15-second attempt.
            TryAgainCommand = new DelegateCommand(async () => await TryConnectAsync());
        }

        private void client_OnDisconnected(object sender, OnDisconnectedEventArgs e)
        {
            // The async lambda returns to Invoke at its first await, so the retry loop continues
            // on the UI thread without holding up the thread that raised the event.
            Application.Current.Dispatcher.Invoke(async () =>
            {
                if (!e.UserRequestedDisconnect)
                {
                    Visibility = Visibility.Visible;
                    // A fresh source per disconnect, so a cancel from an earlier episode does not
                    // stop this loop at its first delay.
                    _autoRetryCts = new System.Threading.CancellationTokenSource();
                    // Checked after each attempt. For a disconnect at 0 s, attempts come at about
                    // 15 s, 30 s, 45 s and so on, until IsConnected is true or the token is
                    // cancelled.
                    while (!AMIClient.IsConnected)
                    {
                        try
                        {
                            await Task.Delay(TimeSpan.FromSeconds(15), _autoRetryCts.Token);
                        }
                        // Thrown when cancelled
                        catch (OperationCanceledException)
                        {
                            break;
                        }
                        await TryConnectAsync();
                    }
                }
            });
        }

        private async Task TryConnectAsync()
        {
            // Skips when already connected, when a connect is in progress (for example from
            // TryAgainCommand), or when no phone has been authenticated yet.
            if (!AMIClient.IsConnected && !AMIClient.IsConnecting && _lastPhoneUsed != null)
            {
                var result = await AMIClient.ConnectAsync(_lastPhoneUsed);
                if (result.HasError)
                {
                    // The panel stays visible with this message, and the loop tries again after
                    // the next delay.
                    ErrorText = result.Message;
                }
                else
                {
                    Visibility = Visibility.Collapsed;
                    ErrorText = "";
                }
            }
        }

        private void client_OnAuthenticated(object sender, OnAuthenticatedEventArgs args)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                // Records the phone that just authenticated, which is the target of every later
                // retry.
                _lastPhoneUsed = AMIClient.ActivePhone;
                // A connection made any way, such as by the user, ends the retry loop and its panel.
                _autoRetryCts.Cancel();
                Visibility = Visibility.Collapsed;
                ErrorText = "";
            });
        }
    }

    /// <summary>
    /// Backs the connecting panel; its only action cancels the connect attempt that the AMI client
    /// is running.
    /// </summary>
    public class ConnectingUserControlViewModel
    {
        public IAMIClient AMIClient { get; }

        public DelegateCommand CancelCommand { get; }

        public ConnectingUserControlViewModel(IAMIClient amiClient)
        {
            AMIClient = amiClient;

            // Uses the single-delegate overload, with no CanExecute condition of its own.
            CancelCommand = new DelegateCommand(
                () =>
                {
                    AMIClient.ConnectCancellationTokenSource.Cancel();
                });
        }
    }

    /// <summary>
    /// Lists the configured phones as per-phone view models and opens the dialog to add a phone.
    /// </summary>
    public class PhoneSelectorUserControlViewModel
    {
        public DelegateParameterCommand<DependencyObject> AddPhoneCommand { get; }

        /// <summary>
        /// A List of PhoneUserControlViewModel objects that have been converted from a list of Phone objects.
        /// Using a MappedObservableCollection here to keep track of each ViewModel's Phone
        /// </summary>
        public ObservableCollection<PhoneUserControlViewModel> Phones { get; set; }

        private IUnityContainer Container { get; }
        private IWindowManager WindowManager { get; }

        public PhoneSelectorUserControlViewModel(IPhoneManager phoneManager,
            IWindowManager windowManager, IUnityContainer container)
        {
            WindowManager = windowManager;
            Container = container;

            // Each Phone in phoneManager.Phones is mapped to a freshly resolved
            // PhoneUserControlViewModel with that phone assigned. Only the mapped target
            // collection is exposed for binding.
            Phones = new MappedObservableCollection<Phone, PhoneUserControlViewModel>(o =>
            {
                var phoneUserControlViewModel = Container.Resolve<PhoneUserControlViewModel>();
                phoneUserControlViewModel.Phone = o;
                return phoneUserControlViewModel;
            }, phoneManager.Phones).TargetCollection;

            // Adding is allowed only while the phone manager does not set PreventAdding.
            AddPhoneCommand = new DelegateParameterCommand<DependencyObject>(
            (dependencyObject) =>
            {
                return !phoneManager.PreventAdding;
            },
            (dependencyObject) =>
            {
                AddEditPhoneWindow window = WindowManager.CreateWindow<AddEditPhoneWindow>();
                if (dependencyObject != null)
                {
                    // The owner is the window that contains the element passed as the parameter.
                    window.Owner = Window.GetWindow(dependencyObject);
                }
                // DependencyOverride<Phone>(null) makes Unity supply null for the Phone
                // dependency, so the dialog's view model receives no existing phone.
                window.DataContext = Container.Resolve<AddEditPhoneWindowViewModel>(new DependencyOverride<Phone>(null));
                window.ShowDialog();
            });

        }

    }
}
