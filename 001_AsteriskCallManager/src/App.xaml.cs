/*
 * Starts the call manager and wires it together. Startup fills a Unity container with shared
 * services and shows a splash screen while settings, toolbar settings, call history, servers,
 * phones and plug-ins load in that order. It then opens the main window and subscribes to the AMI
 * client's call and connection events, whose handlers update settings, window state and call
 * history. A dial command bound on the Window class routes a number either to a caller ID chooser
 * or straight to the primary phone. Shutdown cancels the shared token and saves history and
 * phones; IsACMShuttingDown lets the closing handler tell a user close from that final one.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using Unity;
using Unity.Lifetime;
using AsteriskCallManager.MainWindow;
using AsteriskCallManager.PluginManager;
using AsteriskCallManager.Updater;
using AsteriskCallManagerPluginAPI;
using AsteriskCallManagerPluginAPI.Events;
using AsteriskCallManagerEngine;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.ComponentModel;

namespace AsteriskCallManager
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application, IApp
    {
        /// <summary>
        /// Routed dial command whose parameter is the number to call; any window can raise it
        /// because the binding is registered on the Window class.
        /// </summary>
        public static readonly RoutedCommand CallCommand = new RoutedCommand();

        private static Mutex _mutex;

        private IAMIClient amiClient;
        private IACMBasicSettings acmBasicSettings;
        private IUnityContainer unityContainer;
        private ICallHistoryManager callHistoryManager;
        private IWindowManager windowManager;
        private IPhoneManager phoneManager;
        private IServerManager serverManager;
        private IPluginManager pluginManager;
        private INotificationManager notificationManager;
        private IToolbarSettings toolbarSettings;
        private IApplicationUpdater applicationUpdater;

        public App()
        {
            // Ties execution to the dial handler and enablement to whether the AMI client is
            // connected.
            CommandBinding commandBinding = new CommandBinding(
                CallCommand,
                this.CallCommandBinding_OnExecuted,
                this.CallCommandBinding_OnCanExecute
                );

            // Class-level registration applies to every Window and its subclasses, so new windows
            // need no binding of their own.
            CommandManager.RegisterClassCommandBinding(typeof(Window), commandBinding);
        }

        /// <summary>
        /// Set only after the final saves, just before the application shuts down; the closing
        /// handler and the statistics loop both read it.
        /// </summary>
        public bool IsACMShuttingDown { get; private set; }
        /// <summary>
        /// Shared token cancelled at shutdown, which ends the statistics loop's five-hour wait.
        /// </summary>
        public CancellationTokenSource ShutdownCts { get; private set; }

        /// <summary>
        /// Runs the startup sequence, where each step depends on services registered by the steps
        /// before it.
        /// </summary>
        private async void AppStartup(object sender, StartupEventArgs args)
        {

            unityContainer = new UnityContainer();

            unityContainer.RegisterType<IApplicationUpdater, ApplicationUpdater>();
            unityContainer.RegisterType<ICertificateInspector, SolvodorCertificateInspector>();

            // Registering the container itself lets resolved types take it as a dependency.
            unityContainer.RegisterInstance(unityContainer);
            unityContainer.RegisterInstance<IAMIClient>(new Asterisk18Client());
            unityContainer.RegisterInstance<IPhoneManager>(new PhoneManager());
            unityContainer.RegisterInstance<IServerManager>(new ServerManager());
            notificationManager = new NotificationManager();
            unityContainer.RegisterInstance(notificationManager, new SingletonLifetimeManager());
            phoneManager = unityContainer.Resolve<IPhoneManager>();
            serverManager = unityContainer.Resolve<IServerManager>();

            this.ShutdownCts = new CancellationTokenSource();


            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);

            amiClient = unityContainer.Resolve<IAMIClient>();

            unityContainer.RegisterInstance<IAsteriskCallManagerGUI>(new AsteriskCallManagerGui(this));

            // loading splash screen
            var splashscreen = unityContainer.Resolve<SplashScreen>();
            SetSplashScreenLoadingText(splashscreen, "Starting " + Utils.ApplicationNameAndVersion);
            splashscreen.Show();

            // Each short delay yields to the dispatcher so the splash screen can repaint its new
            // loading text before the next step.
            await Task.Delay(10);
            SetSplashScreenLoadingText(splashscreen, "Loading Settings");

            await Task.Delay(10);

            // Settings must be loaded before the single-instance check, because that check reads
            // AllowMultipleInstances.
            unityContainer.RegisterInstance<IACMBasicSettings>(await ACMBasicSettings.LoadSettingAsync<ACMBasicSettings>());
            acmBasicSettings = unityContainer.Resolve<IACMBasicSettings>();

            // load the saved application updater configuration if it exists
            applicationUpdater = unityContainer.Resolve<IApplicationUpdater>();
            unityContainer.RegisterInstance(applicationUpdater);

            bool createdNew = false;
            try
            {
                // createdNew is false when the named mutex already exists, meaning another
                // instance holds it.
                _mutex = new Mutex(false, @"LGAsteriskCallManagerGUIMutex", out createdNew);
            }
            catch (Exception)
            {

                // ignore - this occurs when acm is closed forcefully 
            }

            // If creating the mutex threw, createdNew stays false, so startup continues only when
            // multiple instances are allowed.
            if (!createdNew && !acmBasicSettings.AllowMultipleInstances)
            {
                CallManagerMessageBoxWindow.Show("An instance of this application is already running", "Call Manager");
                Current.Shutdown();
                return;
            }

            
            SetSplashScreenLoadingText(splashscreen, "Loading tool-bar settings");

            await Task.Delay(10);

            unityContainer.RegisterInstance<IToolbarSettings>(await ToolbarSettings.LoadSettingAsync<ToolbarSettings>());
            toolbarSettings = unityContainer.Resolve<IToolbarSettings>();

            SetSplashScreenLoadingText(splashscreen, "Loading call history");
            await Task.Delay(10);
            unityContainer.RegisterType<ICallHistoryManager, CallHistoryManager>();
            // Resolving once and registering the result as an instance makes every later resolve
            // return the same call history manager.
            unityContainer.RegisterInstance<ICallHistoryManager>(unityContainer.Resolve<ICallHistoryManager>());
            callHistoryManager = unityContainer.Resolve<ICallHistoryManager>();
           
            await callHistoryManager.ReadFromDiskAsync();

            SetSplashScreenLoadingText(splashscreen, "Loading servers");
            await Task.Delay(10);

            await serverManager.LoadFromDiskAsync();

            SetSplashScreenLoadingText(splashscreen, "Loading phones");
            await Task.Delay(10);

            // Phones load against the already loaded server list, and the servers' configuration
            // step then receives the phone manager, so this order must hold.
            await phoneManager.LoadFromDiskAsync(serverManager.Servers);
            await serverManager.LoadFromConfigurationAsync(phoneManager);
            // The server configuration's policy flags and queue feature codes are copied onto the
            // phone manager after both have loaded.
            phoneManager.PreventAdding = serverManager.PreventAdding;
            phoneManager.PreventAutoUpdate = serverManager.PreventAutoUpdate;
            phoneManager.QueueLoginFeatureCode = serverManager.QueueLoginFeatureCode;
            phoneManager.QueueLogoutFeatureCode = serverManager.QueueLogoutFeatureCode;

            windowManager = unityContainer.Resolve<WindowManager>();
            unityContainer.RegisterInstance<IWindowManager>(windowManager);

            try
            {

                unityContainer.RegisterType<IPluginManager, PluginManager.PluginManager>();
                // Same resolve-then-register pattern, so the plug-in manager is shared by
                // everything that resolves it later.
                unityContainer.RegisterInstance<IPluginManager>(unityContainer.Resolve<IPluginManager>());
                pluginManager = unityContainer.Resolve<IPluginManager>();

                // Plug-ins report their progress on the splash screen while they load.
                pluginManager.OnPluginLoading += (o, a) =>
                {
                    SetSplashScreenLoadingText(splashscreen, a.Message);
                };

                var result = await pluginManager.Start(amiClient, unityContainer.Resolve<IAsteriskCallManagerGUI>(), unityContainer);

                // Plug-ins that fail to load are listed, but startup continues.
                if(result.HasError)
                {
                    CallManagerMessageBoxWindow.Show(result.Message, "The following plug-in's failed to load");
                }
            }
            catch (Exception e)
            {
                // An exception from the plug-in manager is fatal; the process exits with code 1
                // once the message box returns OK.
                if(CallManagerMessageBoxWindow.Show(e.Message, "Fatal Error") == MessageBoxResult.OK)
                {
                    Environment.Exit(1);
                }
            }

            SetSplashScreenLoadingText(splashscreen, "Querying for Asterisk Server Configurations");

            await Task.Delay(10);

            ACMMainWindow w = this.unityContainer.Resolve<ACMMainWindow>();
            MainWindow = w;

            // Injects container dependencies into the phone selector control that the main
            // window's markup created by name.
            this.unityContainer.BuildUp(typeof(PhoneSelectorUserControl), w.FindName("PhoneSelectorUserControl"));
            w.Show();
            w.Activate();


            // Handlers are attached only after the main window exists, because they change
            // MainWindow.
            amiClient.OnCallAdded += Client_OnCallAdded;
            amiClient.OnCallRemoved += Client_OnCallRemoved;
            amiClient.OnAuthenticated += Client_OnAuthenticated;
            amiClient.OnDisconnected += AmiClient_OnDisconnected;

            w.Closing += this.AcmMainWindow_Closing;

            unityContainer.RegisterInstance<PopupSearchUserControlViewModel>(unityContainer.Resolve<PopupSearchUserControlViewModel>());

            // Runs the statistics loop in the background without blocking the rest of startup.
            Task.Run(async () => await this.SendStatisticsHomeAsync(ShutdownCts));

            // Periodic update checks follow the server configuration's auto-update policy copied
            // onto the phone manager above.
            if (!phoneManager.PreventAutoUpdate)
            {
                applicationUpdater.StartPeriodicCheckForUpdates();
            }
            splashscreen.Close();
        }

        /// <summary>
        /// Returns the notification's Guid so the caller can later dismiss it with
        /// CancelNotification.
        /// </summary>
        public async Task<Guid> ShowNotificationAsync(UserControl userControl, int? milliseconds)
        {
            var notification = notificationManager.CreateNotification(userControl, milliseconds);
            await notificationManager.ShowAsync(notification);
            return notification.Guid;
        }

        public void CancelNotification(Guid guid)
        {
            notificationManager.Cancel(guid);
        }

        /// <summary>
        /// Does nothing when the splash screen or its view model is null.
        /// </summary>
        private static void SetSplashScreenLoadingText(SplashScreen? splashScreen, string message)
        {
            if (splashScreen?.ViewModel is not null)
            {
                splashScreen.ViewModel.LoadingText = message;
            }
        }

        private async void AcmMainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Current.Shutdown closes the main window again; returning without cancelling lets
            // that second close go through.
            if (this.IsACMShuttingDown)
            {
                // we have already said yes to closing, and this is being re-entered
                return;
            }

            MainWindow.Activate();

            if (CallManagerMessageBoxWindow.Show("Are you sure you would like to close Asterisk Call Manager?", "Close call manager?", MessageBoxButton.YesNo) != 
                MessageBoxResult.Yes)
            {
                e.Cancel = true;
                return;
            }

            // The window stays open until the saves are done; ShutdownCallManagerAsync then
            // closes it.
            e.Cancel = true;
            // The flag is set inside this call before Shutdown, so the re-entered Closing event
            // takes the early return above.
            await this.ShutdownCallManagerAsync();
        }

        private void Client_OnAuthenticated(object sender, OnAuthenticatedEventArgs args)
        {
            // Marshals onto the UI thread because this touches windows and the active phone.
            Dispatcher.Invoke(() =>
            {
                if (toolbarSettings.OpenWithApp)
                {
                    windowManager.ShowDockableToolbar();
                }

                if (acmBasicSettings.MinimizeMainWindowOnConnect)
                {
                    MainWindow.WindowState = WindowState.Minimized;
                }

                // Watches the active phone so its user agent can be remembered; the subscription
                // is removed on disconnect.
                if (amiClient.ActivePhone is not null)
                {
                    amiClient.ActivePhone.PropertyChanged += ActivePhone_PropertyChanged;
                }
            });
        }

        private void AmiClient_OnDisconnected(object? sender, OnDisconnectedEventArgs e)
        {
            if (amiClient.ActivePhone is not null)
            {
                amiClient.ActivePhone.PropertyChanged -= ActivePhone_PropertyChanged;
            }
        }

        private void ActivePhone_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            // Reacts only to user agent changes, storing the latest value in the basic settings
            // and saving them.
            if (e.PropertyName == nameof(amiClient.ActivePhone.UserAgent))
            {
                acmBasicSettings.LastConnectedPhoneUserAgent = amiClient.ActivePhone?.UserAgent;
                acmBasicSettings.SaveToDiskAsync();
            }
        }

        private void Client_OnCallAdded(object sender, AsteriskCallManagerPluginAPI.Events.CallEventArgs e)
        {
            Dispatcher.Invoke(() =>
            {
                // A null counter starts at 1; otherwise it is incremented, so the first call ever
                // gives 1 and the next gives 2.
                acmBasicSettings.TotalAppCalls = acmBasicSettings.TotalAppCalls == null ? 1 : acmBasicSettings.TotalAppCalls + 1;
                acmBasicSettings.SaveToDiskAsync();

                if (acmBasicSettings.MaximizeOnIncoming)
                {
                    windowManager.ShowACMWindow();
                    if (!MainWindow.IsVisible)
                    {
                        MainWindow.Show();
                    }

                    if (MainWindow.WindowState == WindowState.Minimized)
                    {
                        MainWindow.WindowState = WindowState.Normal;
                    }

                    MainWindow.Activate();
                    // Setting Topmost on and straight off brings the window in front of other
                    // applications without leaving it pinned above them.
                    MainWindow.Topmost = true;
                    MainWindow.Topmost = false;
                    MainWindow.Focus();
                }
            });
        }

        private void Client_OnCallRemoved(object sender, AsteriskCallManagerPluginAPI.Events.CallEventArgs e)
        {
            // Marshals onto the UI thread because this handler changes the window and the bound
            // call history.
            Dispatcher.Invoke(async () =>
            {
                // Minimizes only when this was the last active call and it was not ignored, so an
                // ignored call leaves the window as it is.
                if (acmBasicSettings.MinimizeOnLastCall && !e.Call.CallIgnored && amiClient.ActiveCalls.Count == 0)
                {
                    MainWindow.WindowState = WindowState.Minimized;
                }

                await callHistoryManager.AddItem(e.Call);
            });
        }

        /// <summary>
        /// Sends usage statistics once right away, then every five hours, until the token is
        /// cancelled or shutdown begins.
        /// </summary>
        private async Task SendStatisticsHomeAsync(CancellationTokenSource cts)
        {
            var usageStatisticsManager = new UsageStatisticsManager(this.acmBasicSettings);

            while (!this.IsACMShuttingDown)
            {
                await usageStatisticsManager.SendStatsHome(cts);

                try
                {
                    // Cancellation during the wait ends the loop at once instead of waiting out
                    // the five hours.
                    await Task.Delay(TimeSpan.FromHours(5), cts.Token);
                }
                catch (OperationCanceledException)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Sends a crash report only when the user has opted in; null settings count as not opted
        /// in.
        /// </summary>
        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // if ex optin, report error anonymously

            if(acmBasicSettings?.ReportErrorsAnonymously != true)
            {
                return;
            }

            // Chooses between two endpoints depending on whether a dev build type is set.
            string? devOrProdapi2 = Utils.DevBuildType == null ? "https://api2.crashreports.example" : "https://devapi2.crashreports.example";

            using (var hc = new HttpClient())
            {
                // Construct object with fields to be submitted via the API call
                object apiGatewayParam = new
                {
                    Message = (e.ExceptionObject as Exception)?.Message,
                    AppVersion = Utils.ApplicationVersion,
                    // The report is anonymous, so the account name is not sent.
                    UserName = string.Empty,
                    StackTrace = e.ExceptionObject.ToString()
                };

                var message = new HttpRequestMessage(HttpMethod.Post, devOrProdapi2 + "/CrashReports/Default.ReportCrash()");
                message.Content = new StringContent(JsonSerializer.Serialize(apiGatewayParam), Encoding.UTF8, "application/json");

                message.Headers.Add("X-LGAppName", "CallManager");

                // Block on the async operation to make this synchronous
                hc.SendAsync(message).Wait();
            }
        }

        /// <summary>
        /// Cancels background work first, then saves call history and phones before the flag and
        /// Shutdown, so the window stays open until both saves finish.
        /// </summary>
        public async Task ShutdownCallManagerAsync()
        {
            this.ShutdownCts?.Cancel();
            await callHistoryManager.SaveToDiskAsync();
            await phoneManager.SaveToDiskAsync();
            IsACMShuttingDown = true;
            Current.Shutdown();
        }

        private void CallCommandBinding_OnCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Dialing is enabled only while the AMI client is connected.
            e.CanExecute = amiClient.IsConnected;
        }
         
        private async void CallCommandBinding_OnExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Ignores any parameter that is not a string.
            if (e.Parameter is not string numberToDial)
            {
                return;
            }

            // Closes any caller ID chooser already open so only one prompt is shown at a time.
            var alreadyOpenWindow = Application.Current.Windows.OfType<ChooseCallerIdWindow>().FirstOrDefault();
            alreadyOpenWindow?.Close();

            // Prompts only when the setting is on, plug-ins supply caller ID numbers and the
            // number is longer than six characters: "5551234" prompts, while "1001" dials
            // directly.
            if (acmBasicSettings.ShowOutgoingCallerIdPromptBeforePlacingCall &&
                pluginManager.OutboundCallerIdNumbers.Any() && numberToDial.Length > 6)
            {
                var w = this.unityContainer.Resolve<ChooseCallerIdWindow>();
                if (w.ViewModel is not null)
                {
                    w.ViewModel.PhoneNumberToCall = numberToDial;
                    w.ViewModel.OutboundCallerIdNumbers = pluginManager.OutboundCallerIdNumbers;
                    w.ViewModel.Window = w;
                }

                w.Show();
                w.Activate();
            }
            else
            {
                // Dials straight from the primary phone.
                var success = await amiClient.CallWithPrimaryPhoneAsync(numberToDial, true,
                    CancellationToken.None, "acm-do-not-autoanswer");

                if (!success)
                {
                    var userControl = new DismissableNotification();
                    var notification = notificationManager.CreateNotification(userControl);
                    // The notification's dismiss action cancels that same notification.
                    var vm = new DismissableNotificationViewModel(() =>
                    {
                        notificationManager.Cancel(notification);
                    })
                    {
                        Text = "Call failed. Please try again later.",
                        Type = DismissableNotificationType.Error
                    };

                    userControl.DataContext = vm;

                    notificationManager.ShowAsync(notification);
                }
            }
        }

        /// <summary>
        /// Brings the main window to the front.
        /// </summary>
        public void Activate()
        {
            Application.Current.MainWindow.Activate();
        }
    }
}
