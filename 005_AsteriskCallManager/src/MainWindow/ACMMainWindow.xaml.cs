/*
 * Drives the main window: the window itself only loads its XAML, and Unity injects a view model
 * that holds the services, child view models and commands its bindings use. The view model's
 * constructor stores the injected services, resolves the rest from the container, and builds each
 * command as a lambda over them. Loaded first registers the phone, then starts the plugin manager,
 * then optionally starts an update check. Unloaded closes the window manager.
 */
using AsteriskCallManager.Commands;
using AsteriskCallManager.Updater;
using AsteriskCallManagerPluginAPI;
using AsteriskCallManagerPluginAPI.Commands;
using System;

using AsteriskCallManager.Windows;
using Unity;
using System.Windows.Threading;
using System.Windows;

namespace AsteriskCallManager.MainWindow
{
	public partial class ACMMainWindow : CustomWindow
	{
		/// <summary>
		/// Unity sets this property after construction only when the window is resolved through the
		/// container; a window created with new leaves it null.
		/// </summary>
		[Dependency]
		public ACMMainWindowViewModel ViewModel { get; set; }

		public ACMMainWindow()
		{
			InitializeComponent();
		}
	}
	
	public class ACMMainWindowViewModel : ObservableObject
	{
		public IAMIClient AMIClient { get; set; }
		public IPhoneManager PhoneManager { get; set; }
		public IACMBasicSettings ACMBasicSettings { get; set; }
		public IUnityContainer UnityContainer { get; set; }
		public IWindowManager WindowManager { get; set; }
		
		/// <summary>
		/// These get-only services are set once in the constructor, unlike the settable ones above,
		/// which can be replaced afterwards.
		/// </summary>
		public ICallHistoryManager CallHistoryManager { get; }
		public INotificationManager NotificationManager { get; }
		public IApplicationUpdater ApplicationUpdater { get; }

		private MainTabControlViewModel _mainTabControlViewModel;
		public MainTabControlViewModel MainTabControlViewModel
		{
			get { return _mainTabControlViewModel; }
			set { SetProperty(ref _mainTabControlViewModel, value); }
		}

		private ConnectingUserControlViewModel _connectingUserControlViewModel;
		public ConnectingUserControlViewModel ConnectingUserControlViewModel
		{
			get { return _connectingUserControlViewModel; }
			set { SetProperty(ref _connectingUserControlViewModel, value); }
		}

		private AutoRetryConnectUserControlViewModel _autoRetryConnectUserControlViewModel;
		public AutoRetryConnectUserControlViewModel AutoRetryConnectUserControlViewModel
		{
			get { return _autoRetryConnectUserControlViewModel; }
			set { SetProperty(ref _autoRetryConnectUserControlViewModel, value); }
		}

		public PopupSearchUserControlViewModel PopupSearchUserControlViewModel { get; }

		public QueuePauseButtonViewModel QueuePauseButtonViewModel { get; }
		public QueueLoginButtonViewModel QueueLoginButtonViewModel { get; }

		public DelegateCommand CallVoiceMailCommand { get; }
		public DelegateCommand ClearCallHistoryCommand { get; }
		public DelegateParameterCommand<Window> MinimizeCommand { get; }
		public DelegateParameterCommand<Window> MaximizeCommand { get; }
		public DelegateParameterCommand<Window> CheckForUpdateCommand { get; }
		public DelegateCommand DisconnectCommand { get; }
		public DelegateCommand OpenRolodexToolbarCommand { get; }
		public DelegateParameterCommand<Window> OpenPluginManagerWindowCommand { get; }
		public DelegateParameterCommand<Window> OpenManageServersWindowCommand { get; }
		public DelegateParameterCommand<Window> OpenAboutWindowCommand { get; }
		public DelegateParameterCommand<Window> OpenOptionsWindowCommand { get; }

		/// <summary>
		/// This has no backing field and is re-read from the updater on every get, so the binding
		/// refreshes only when a change notification is raised for it.
		/// </summary>
		public Visibility CheckingForUpdateTextVisibility => ApplicationUpdater.IsCheckingForUpdate ? Visibility.Visible : Visibility.Collapsed;

		public void OnDeactivated()
		{
		}

		/// <summary>
		/// This is an async void event handler, so the caller cannot await it. The sender is cast
		/// with as, so a sender that is not a Window yields a null window here.
		/// </summary>
		public async void Loaded(object sender, RoutedEventArgs _e)
		{
			Window window = sender as Window;

			// The await resumes on the WPF dispatcher, so the later window calls run on the UI
			// thread.
			Result result = await PhoneManager.Register();

			if (result.IsFailure)
			{
				WindowManager.ShowAMIConnectionStatus(window);
			}

			// Plugins start even when registration failed; only the connection status window is
			// shown first.
			await UnityContainer.Resolve<IPluginManager>().Start(AMIClient, WindowManager.AsteriskCallManagerGUI, UnityContainer);
			
			// The returned task is not awaited, so Loaded finishes without waiting for the check.
			if (AsteriskCallManagerSettings.Default.CheckForUpdatesOnStartup)
				ApplicationUpdater.CheckForUpdateAsync();
		}

		/// <summary>
		/// The null-conditional call does nothing when no window manager was set.
		/// </summary>
		public void Unloaded() => WindowManager?.Close();
		

		public ACMMainWindowViewModel(
			ICallHistoryManager callHistoryManager,
			IAMIClient amiClient,
			IPhoneManager phoneManager,
			IACMBasicSettings basicSettings,
			IUnityContainer unityContainer,
			IWindowManager windowManager,
			IApplicationUpdater applicationUpdater)
		{
			CallHistoryManager = callHistoryManager;
			AMIClient = amiClient;
			PhoneManager = phoneManager;
			ACMBasicSettings = basicSettings;
			UnityContainer = unityContainer;
			WindowManager = windowManager;
			ApplicationUpdater = applicationUpdater;
		
			// This manager is taken from the container rather than passed in, like the child view
			// models below.
			NotificationManager = unityContainer.Resolve<INotificationManager>();

			MainTabControlViewModel = unityContainer.Resolve<MainTabControlViewModel>();
			ConnectingUserControlViewModel = unityContainer.Resolve<ConnectingUserControlViewModel>();
			AutoRetryConnectUserControlViewModel = unityContainer.Resolve<AutoRetryConnectUserControlViewModel>();

			PopupSearchUserControlViewModel = unityContainer.Resolve<PopupSearchUserControlViewModel>();
			
			QueuePauseButtonViewModel = unityContainer.Resolve<QueuePauseButtonViewModel>();
			QueueLoginButtonViewModel = unityContainer.Resolve<QueueLoginButtonViewModel>();

			// The container is asked for a voice-mail manager on each execution, and the ?. skips
			// dialing when it returns null.
			CallVoiceMailCommand = new DelegateCommand(() => unityContainer.Resolve<IVoiceMailManager>()?.DialVoiceMail());
			ClearCallHistoryCommand = new DelegateCommand(() => CallHistoryManager.ClearCallHistory());
			MinimizeCommand = new DelegateParameterCommand<Window>((window) => { if (window != null) window.WindowState = WindowState.Minimized; });
			// A null window is ignored. Normal becomes Maximized; any other state, including
			// Minimized, goes back to Normal.
			MaximizeCommand = new DelegateParameterCommand<Window>((window) => { if (window != null) window.WindowState = window.WindowState == WindowState.Normal ? WindowState.Maximized : WindowState.Normal; });
			// The first notification fires once the check has begun, so IsCheckingForUpdate is
			// already set at that moment.
			CheckForUpdateCommand = new DelegateParameterCommand<Window>(async (window) =>
			{
				// The check is started but not awaited yet, so the first notification below is
				// raised while the check is running.
				var checkForUpdate = applicationUpdater.CheckForUpdateAsync();

				OnPropertyChanged(nameof(CheckingForUpdateTextVisibility));

				await checkForUpdate;
				
				// The second notification lets the binding read the flag again once the check has
				// ended.
				OnPropertyChanged(nameof(CheckingForUpdateTextVisibility));
			});
			DisconnectCommand = new DelegateCommand(() => WindowManager.Close(true));
			// These window commands resolve IWindowManager from the container on each execution
			// instead of using the WindowManager property.
			OpenRolodexToolbarCommand = new DelegateCommand(() => UnityContainer.Resolve<IWindowManager>().ShowRolodex());
			OpenPluginManagerWindowCommand = new DelegateParameterCommand<Window>((window) => UnityContainer.Resolve<IWindowManager>().ShowPluginManager(window));
			OpenManageServersWindowCommand = new DelegateParameterCommand<Window>((window) => UnityContainer.Resolve<IWindowManager>().ShowManageServers(window));
			OpenAboutWindowCommand = new DelegateParameterCommand<Window>((window) => UnityContainer.Resolve<IWindowManager>().ShowAbout(window));
			OpenOptionsWindowCommand = new DelegateParameterCommand<Window>((window) => UnityContainer.Resolve<IWindowManager>().ShowOptions(window));
		}
	}
}
