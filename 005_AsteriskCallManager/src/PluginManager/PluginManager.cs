/*
 * Loads plugins and fans application requests out to them. Start must run first, because it alone
 * fills the plugin list; every other member reads that list. Enabling and disabling a plugin call
 * its load and unload hooks, and on success persist every plugin's Settings keyed by its Name.
 * Caller-id and contact searches query the plugins one after another and stream each plugin's
 * results as they arrive.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using AsteriskCallManagerPluginAPI;
using AsteriskCallManagerPluginAPI.Events;
using AsteriskCallManagerPluginAPI.SearchResults;
using System.Collections.ObjectModel;
using Unity;
using System.Windows.Controls;
using System.Windows;
using System.Threading;

namespace AsteriskCallManager.PluginManager
{
	public class PluginManager : IPluginManager
	{
        public delegate void PluginLoadingHandler(Object sender, PluginLoadingArgs e);

        /// <summary>
        /// This list is appended only by Start, so calling Start twice would list each plugin
        /// twice.
        /// </summary>
        private readonly List<IPlugin> _plugins = new List<IPlugin>();

        public ObservableCollection<OutboundCallerIdNumber> OutboundCallerIdNumbers { get; set; }
        public event PluginLoadingHandler OnPluginLoading;

        public async Task<Result> Start(IAMIClient client, IAsteriskCallManagerGUI acmGui, IUnityContainer unityContainer)
        {
            // Saved settings are cloned on a worker thread, and later changes to plugin settings
            // do not alter the stored object until SaveToDiskAsync replaces it.
            PluginSettings pluginSettings = await Task.Run(() => AsteriskCallManagerSettings.Default.Plugins.Clone() as PluginSettings);

            // This local iterator creates plugins lazily as the loop below advances; both plugins
            // receive the assembly that defines IPlugin.
            IEnumerable<IPlugin> plugins()
            {
                Assembly pluginSDKAssembly = Assembly.GetAssembly(typeof(IPlugin));

                yield return new BuiltInPlugin(pluginSDKAssembly, client, acmGui);

                yield return new AsteriskCallManagerContactsPlugin(pluginSDKAssembly, client, acmGui);
            }

            foreach (IPlugin p in plugins())
			{
				_plugins.Add(p);

				// A saved entry under the plugin's Name replaces its own default settings; with no
				// entry, the defaults stay.
				p.Settings = pluginSettings.ContainsKey(p.Name)
					? pluginSettings[p.Name]
					: p.Settings;

                // Listeners see the plugin after its settings are assigned but before it is
                // loaded.
                OnPluginLoading?.Invoke(this, new PluginLoadingArgs(p));

                // Null settings leave the plugin disabled.
                p.IsEnabled = p.Settings?.IsEnabled ?? false;

                if (p.IsEnabled)
				{
					Result result = await p.OnLoadAsync();
                    
                    // A failed load is followed by an unload and a disabled flag, but Start still
                    // goes on to the next plugin.
                    if (!result.IsSuccess)
					{
						await p.OnUnloadAsync();

						p.IsEnabled = false;
					}
				}
			}

			return Result.Success;
		}

		public IEnumerable<IPlugin> GetPlugins() => _plugins;

		/// <summary>
		/// Returns null when no plugin has the name, and throws when more than one does.
		/// </summary>
		public IPlugin GetPlugin(String pluginName) =>
			GetPlugins().SingleOrDefault(p => p.Name == pluginName);

		/// <summary>
		/// Because this is async void, callers cannot await the unload or the save.
		/// </summary>
		public async void DisablePlugin(IPlugin p)
		{
			await p.OnUnloadAsync();

			p.IsEnabled = false;

			await SaveToDiskAsync();
		}

		public async void EnablePlugin(IPlugin p)
		{
			Result result = await p.OnLoadAsync();

			// On failure this returns before saving, so stored settings are not rewritten.
			if (!result.IsSuccess)
			{
				await p.OnUnloadAsync();

				p.IsEnabled = false;

				return;
			}

			p.IsEnabled = true;

			await SaveToDiskAsync();
		}

		/// <summary>
		/// Builds a fresh map from every plugin's current Settings and replaces the stored map
		/// wholesale; if two plugins share a Name, the later one wins.
		/// </summary>
		public async Task SaveToDiskAsync()
		{
			await Task.Run(() =>
			{
				PluginSettings pluginSettings = new PluginSettings();

				foreach (IPlugin p in GetPlugins())
					pluginSettings[p.Name] = p.Settings;

				AsteriskCallManagerSettings.Default.Plugins = pluginSettings;
				AsteriskCallManagerSettings.Default.Save();
			});
		}

		public UserControl ShowPluginSettings(IPlugin p) => p.DisplaySettingsControl();

		/// <summary>
		/// PLINQ runs the handlers in parallel on pool threads in no set order, so plugin handlers
		/// may run off the UI thread.
		/// </summary>
		public void FocusedObjectChanged(IAsteriskCall call) => GetPlugins().AsParallel().ForAll(p => p.FocusedObjectChanged(call));
		
		public List<ToolBar> GetRolodexToolbars() => GetPlugins().Select(p => p.GetRolodexToolbar()).ToList();
		public List<ToolBar> GetCallDetailToolbars() => GetPlugins().Select(p => p.GetCallDetailToolbar()).ToList();

        public ObservableCollection<OutboundCallerIdNumber> CallerIdOptions { get; set; }

        /// <summary>
        /// The number is reduced to digits, so "(12) 34-5" becomes "12345". A result built from the
        /// call itself is always yielded first. Cancellation is checked only once, before any
        /// plugin is queried.
        /// </summary>
        public async IAsyncEnumerable<CallerIdLookupResult> SearchCallerId(ICall call, [EnumeratorCancellation] CancellationToken cancellationToken = default)
        {
            string cleanedCallerId = string.Join("", call.Number.Where(c => char.IsDigit(c)));

            if (cancellationToken.IsCancellationRequested)
                yield break;

            async IAsyncEnumerable<CallerIdLookupResult> query(IPlugin plugin)
            {
                ObservableCollection<CallerIdLookupResult> lookupResults = await Task.Run(() => plugin.LookupCallerId(cleanedCallerId));
                
                foreach (CallerIdLookupResult lookupResult in lookupResults)
                    yield return lookupResult;
            }

            yield return new CallerIdLookupResult(call);

            foreach (IPlugin plugin in GetPlugins())
                await foreach (CallerIdLookupResult result in query(plugin))
                {
                    // The plugin name is prefixed to the destination, so "Office" from plugin
                    // "Alpha" becomes "Alpha - Office".
                    result.Destination = $"{plugin.Name} - { result.Destination}";
                    yield return result;
                }
        }

        /// <summary>
        /// Follows the same pattern as SearchCallerId: plugins are queried in list order, each on a
        /// worker thread, with no prefix and no seed result.
        /// </summary>
        public async IAsyncEnumerable<ISearchResult> SearchContacts(string searchText, [EnumeratorCancellation] CancellationToken cancellationToken = default)
        {
            if (cancellationToken.IsCancellationRequested)
                yield break;

            async IAsyncEnumerable<ISearchResult> query(IPlugin plugin)
            {
                IEnumerable<ISearchResult> searchResults = await Task.Run(() => plugin.Search(searchText));

                foreach (ISearchResult searchResult in searchResults)
                    yield return searchResult;
            }

            foreach (IPlugin plugin in GetPlugins())                
                await foreach (ISearchResult result in query(plugin))
                    yield return result;
        }

        /// <summary>
        /// Flattens every plugin's popup search sources in plugin order.
        /// </summary>
        public IEnumerable<PluginSearchSource> GetPluginSearchSources()
        {
            foreach (IPlugin plugin in GetPlugins())
                foreach (PluginSearchSource s in plugin.PopupSearchSources)
                    yield return s;
        }
    }
}
