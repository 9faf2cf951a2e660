using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows;
using AsteriskCallManagerPluginAPI.Events;
using AsteriskCallManagerPluginAPI.SearchResults;

namespace AsteriskCallManagerPluginAPI
{
    /// <summary>
    /// Base Class For Call Manager Plugins
    /// </summary>
    public abstract class CallManagerPlugin : ObservableObject, IPlugin, IDisposable
    {
        /// <summary>
        /// Writing these fields directly skips both the change notification and the Start/Stop that
        /// the properties run.
        /// </summary>
        protected bool _isRunning;
        protected bool _isEnabled;
        protected bool _isEnabledByDefault;

        /// <summary>
        /// Kept private so that only this class can raise it, through InvokeCallerIdFound; plugins
        /// subscribe through OnCallerIdFound.
        /// </summary>
        private event CallerIdFoundEventHandler CallerIdFound;

        /// <summary>
        /// Name Of The Plugin
        /// </summary>
        public abstract string Name { get; }

        /// <summary>
        /// Description Of The Plugin
        /// </summary>
        public abstract string Description { get; }

        /// <summary>
        /// Version Of The Plugin
        /// </summary>
        public abstract string Version { get; }
        
        /// <summary>
        /// Author of The Plugin
        /// </summary>
        public abstract string Author { get; }

        /// <summary>
        /// Friendly Plugin Name
        /// </summary>
        public abstract string FriendlyName { get; }

        /// <summary>
        /// Initialized the plugin. 
        /// </summary>
        protected abstract void StartPlugin();

        /// <summary>
        /// Called to stop the plugin
        /// </summary>
        protected abstract void StopPlugin();

        /// <summary>
        /// Constructor For The Base Class
        /// </summary>
        /// <param name="amiClient"></param>
        /// <param name="asteriskCallManagerGui"></param>
        public CallManagerPlugin(IAMIClient amiClient, IAsteriskCallManagerGUI asteriskCallManagerGui)
        {
            AmiClient = amiClient;
            AsteriskCallManagerGui = asteriskCallManagerGui;
        }

        /// <summary>
        /// AMI Client
        /// </summary>
        protected IAMIClient AmiClient { get; }

        /// <summary>
        /// GUI Plugin Interface
        /// </summary>
        protected IAsteriskCallManagerGUI AsteriskCallManagerGui { get; }

        /// <summary>
        /// A new id for every instance, so it is not stable across restarts;
        /// OutboundCallerIdNumber.PluginId refers back to it.
        /// </summary>
        public Guid PluginId { get; } = Guid.NewGuid();

        /// <summary>
        /// Called To Get The Plugin Settings User Control
        /// </summary>
        public virtual UserControl SettingsUserControl
            => SettingsUserControlType == null ? null : (UserControl)Activator.CreateInstance(SettingsUserControlType);

        /// <summary>
        /// The type of the settings user control, for a plugin whose own class names no WPF type
        /// </summary>
        protected virtual Type SettingsUserControlType => null;

        /// <summary>
        /// Called To Get The Plugin Settings User Control
        /// </summary>
        public virtual Window SettingsWindow { get; set; }

        /// <summary>
        /// Flags When The Plugin Has A Settings User Control
        /// </summary>
        public bool HasSettingsUserControl => SettingsUserControl != null;

        /// <summary>
        /// Allows a plugin to stop and restart at runtime. Immediately calls Start() or Stop().
        /// </summary>
        public bool IsRunning
        {
            get => _isRunning;
            set
            {
                // There is no check against the current value: setting true while already running
                // calls StartPlugin again.
                _isRunning = value;

                InvokePropertyChanged();

                // Start and Stop write the field again, so the value stays the same, but they
                // raise no second notification.
                if (_isRunning)
                    Start();
                else
                    Stop();
            }
        }

        public bool IsEnabled
        {
            get => _isEnabled;
            set
            {
                _isEnabled = value;
                InvokePropertyChanged();
            }
        }

        public event CallerIdFoundEventHandler OnCallerIdFound
        {
            add => CallerIdFound += value;
            remove => CallerIdFound -= value;
        }

        protected void InvokeCallerIdFound(CallerIdFoundEventArgs args)
        {
            // Handlers run synchronously on the calling thread; with no subscribers, nothing
            // happens.
            CallerIdFound?.Invoke(this, args);
        }

        /// <summary>
        /// If true, the plugin will be enabled on a new install
        /// </summary>
        public bool IsEnabledByDefault
        {
            get => _isEnabledByDefault;
            set
            {
                _isEnabledByDefault = value;
                InvokePropertyChanged();
            }
        }

        /// <summary>
        /// Returns the search sources available for a plugin
        /// </summary>
        public virtual List<PluginSearchSource> PluginSearchSources
        {
            get
            {
                // A new empty list is returned on each read, so items added to it are lost.
                return new List<PluginSearchSource>();
            }
        }

        /// <summary>
        /// Representation of all the outbound caller id numbers this plugin provides.
        /// </summary>
        public ObservableCollection<OutboundCallerIdNumber> OutboundCallerIdNumbers { get; } =
            new ObservableCollection<OutboundCallerIdNumber>();

        /// <summary>
        /// This is called by the call manager to start the plugin.
        /// Sets <code>IsRunning=true</code>.
        /// </summary>
        public void Start()
        {
            // The flag is set before StartPlugin runs, so it stays true even if StartPlugin
            // throws, and no PropertyChanged is raised for IsRunning here.
            _isRunning = true;
            StartPlugin();
        }

        /// <summary>
        /// This is called by the call manager to stop the plugin.
        /// Sets <code>IsRunning=false</code>.
        /// </summary>
        public void Stop()
        {
            // As in Start, the flag changes without a notification, before StopPlugin runs.
            _isRunning = false;
            StopPlugin();
        }

        /// <summary>
        /// User Disables The Plugin
        /// </summary>
        public virtual void Dispose()
        { }

        /// <summary>
        /// This event is called when the user selects a different call.
        /// This happens when the user clicks a new call in the UI or answers
        /// a new call on ot top of another call.
        /// </summary>
        /// <param name="call">Null: no calls, NotNull: the selected call.</param>
        public virtual void OnSelectedCallChanged(IAsteriskCall call)
        {
        }

        /// <summary>
        /// Called To Search Phone Contacts
        /// </summary>
        public virtual Task<IEnumerable<ISearchResult>> SearchContactsAsync(string searchString, PluginSearchSource requestedSearchSource, System.Threading.CancellationToken cancellationToken = default)
        {
            // The default returns an empty sequence, never null.
            return Task.FromResult<IEnumerable<ISearchResult>>(new ISearchResult[0]);
        }

        /// <summary>
        /// This method allows a plugin to provide devices and accounts via parsing a file or
        /// through whatever method works best for the plugin. For instance, if you wanted to 
        /// pull information from a file.
        /// </summary>
        /// <returns></returns>
        public virtual Task<GetProvidedEndPointsResult> GetProvidedEndPointsAsync()
        {
            // The default is a success result with two empty lists.
            return Task.FromResult(new GetProvidedEndPointsResult(new List<AMIServer>(), new List<Phone>()));
        }

        /// <summary>
        /// Returns a ToolBar that will be shown inside the call details popup. 
        /// This is the place to add toolbar buttons that pertain to a specific call.
        /// </summary>
        /// <returns>ToolBar, if no toolbar, null.</returns>
        public virtual ToolBar GetCallDetailToolbar()
            => null;

        /// <summary>
        /// Returns a toolbar that is shown as part of a toolbar that can be docked.
        /// This is not call specific. You can access information about the selected call
        /// by calling the plugin's GetSelectedCall() method. Note, if the call changes,
        /// nothing happens in the UI. You'll need to rebuild the toolbar.
        /// </summary>
        /// <returns>ToolBar, if no toolbar, null.</returns>
        public virtual ToolBar GetDockableToolbar()
            => null;

        /// <summary>
        /// The default returns an empty collection, never null.
        /// </summary>
        public virtual Task<ObservableCollection<CallerIdLookupResult>> LookupCallerId(string callerIdnum, PluginSearchSource requestedSearchSource)
            => Task.FromResult(new ObservableCollection<CallerIdLookupResult>());

        /// <summary>
        /// Holds one instance per settings type; every access goes through a lock on this
        /// dictionary.
        /// </summary>
        private readonly Dictionary<Type, AppSetting> _pluginSettings = new Dictionary<Type, AppSetting>();
        private string _statusDescription;

        /// <summary>
        /// Status text the plugin shows about itself, set through RequestStatusDescriptionChange.
        /// </summary>
        public string StatusDescription
        {
            get => _statusDescription;
            private set => SetField(ref _statusDescription, value);
        }

        protected void RequestStatusDescriptionChange(string statusDescription)
            => StatusDescription = statusDescription;

        /// <summary>
        /// The plugin's settings of type T: loaded from disk on first use, then the same instance
        /// for every caller, so changes made to it are what SaveSettingsAsync writes.
        /// </summary>
        public T GetPluginSetting<T>() where T : AppSetting, new()
        {
            lock (_pluginSettings)
            {
                // Loading runs inside the lock, so first calls for other types wait for it; a
                // failed load still caches the default instance, and the next save writes it over
                // the file.
                if (!_pluginSettings.TryGetValue(typeof(T), out var setting))
                    // Loaded on the thread pool, so a caller on the UI thread cannot deadlock here.
                    _pluginSettings[typeof(T)] = setting = Task.Run(() => AppSetting.LoadSettingAsync<T>()).GetAwaiter().GetResult();
                // The cast always holds, because entries are stored under typeof(T).
                return (T)setting;
            }
        }

        /// <summary>
        /// Saves every setting loaded through GetPluginSetting; stops at the first error.
        /// </summary>
        public async Task<Result> SaveSettingsAsync()
        {
            List<AppSetting> settings;
            // The values are copied under the lock because a lock cannot be held across the awaits
            // below.
            lock (_pluginSettings)
                settings = _pluginSettings.Values.ToList();
            foreach (var setting in settings)
            {
                var result = await setting.SaveToDiskAsync();
                // Settings saved before the error stay written; the ones after it are not
                // attempted.
                if (result.HasError)
                    return result;
            }
            return Result.FromSuccess();
        }
    }
}
