/*
 * Loads plugin assemblies from a Plugins folder, starts the enabled ones, and merges their
 * outbound caller ID numbers and search results for the host application. Start builds the plugin
 * list, applies saved enable flags and subscribes to each plugin's number list; EnablePlugin and
 * DisablePlugin later toggle plugins and save the settings. Call events from the AMI client start
 * caller ID lookups, which fan out to every enabled search source of every enabled, running plugin
 * and stream results back as each source finishes. A per-call cancellation source is kept so a new
 * lookup for a call cancels the one still running.
 */
using AsteriskCallManagerPluginAPI;
using AsteriskCallManagerPluginAPI.Events;
using AsteriskCallManagerPluginAPI.SearchResults;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Controls;
using Unity;

namespace AsteriskCallManager.PluginManager
{
	public class PluginManager : IPluginManager
	{
		public delegate void PluginLoadingHandler(object sender, PluginLoadingArgs e);
		/// <summary>
		/// Starts with an empty handler so raising the event never needs a null check.
		/// </summary>
		public event PluginLoadingHandler OnPluginLoading = (a, c) => { };

		public ObservableCollection<OutboundCallerIdNumber> OutboundCallerIdNumbers { get; set; }

		[ImportMany]
		IEnumerable<IPlugin> _plugins = new List<IPlugin>();

		public ObservableCollection<OutboundCallerIdNumber> CallerIdOptions { get; set; } = new ObservableCollection<OutboundCallerIdNumber>();

		/// <summary>
		/// Keyed by call; holds the cancellation source of the lookup currently running for that
		/// call.
		/// </summary>
		private Dictionary<ICall, CancellationTokenSource> callerIdLookupCTS { get; }

		#region Load Plugins

		/// <summary>
		/// Subscribes to call add and remove events, so lookups begin as soon as the AMI client
		/// reports calls.
		/// </summary>
		public PluginManager(IAMIClient AmiClient)
        {
			OutboundCallerIdNumbers = new ObservableCollection<OutboundCallerIdNumber>();
			AmiClient.OnCallAdded += AmiClient_OnCallAdded;
			AmiClient.OnCallRemoved += AmiClient_OnCallRemoved;
			callerIdLookupCTS = new Dictionary<ICall, CancellationTokenSource>();
		}

		/// <summary>
		/// A plain call is looked up at once and again whenever its caller ID number changes; a
		/// conference call is instead watched for participants joining or leaving.
		/// </summary>
		private void AmiClient_OnCallAdded(object sender, CallEventArgs e)
		{
			if (e.Call is AsteriskCallManagerPluginAPI.Call c)
			{
				c.PropertyChanged += Call_PropertyChanged;
				FindCallerIdContacts(c);
			}

			if (e.Call is AsteriskCallManagerPluginAPI.ConferenceCall cf)
			{
				cf.Participants.CollectionChanged += Participants_CollectionChanged;
			}
		}

		private void Participants_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (e.NewItems != null)
			{
				// Items are cast to ConferenceCaller, so the participant collection must hold only
				// that type.
				foreach (ConferenceCaller newCall in e.NewItems)
				{
					FindCallerIdContacts(newCall);
					newCall.PropertyChanged += Call_PropertyChanged;
				}
			}
			if (e.OldItems != null)
			{
				foreach (ConferenceCaller oldItem in e.OldItems)
				{
					oldItem.PropertyChanged -= Call_PropertyChanged;
				}
			}
		}

		/// <summary>
		/// Undoes the subscriptions made in AmiClient_OnCallAdded.
		/// </summary>
		private void AmiClient_OnCallRemoved(object sender, CallEventArgs e)
		{
			if (e.Call is AsteriskCallManagerPluginAPI.Call c)
			{
				c.PropertyChanged -= Call_PropertyChanged;
			}

			if (e.Call is AsteriskCallManagerPluginAPI.ConferenceCall cf)
			{
				cf.Participants.CollectionChanged -= Participants_CollectionChanged;
			}
		}

		private void Call_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (sender is AsteriskCallManagerPluginAPI.Call c && e.PropertyName == nameof(c.CallerIdNum))
			{
				FindCallerIdContacts(c);
			}
		}

		public async Task<Result> Start(IAMIClient client, IAsteriskCallManagerGUI acmGui, IUnityContainer unityContainer)
		{
			OnPluginLoading(this, new PluginLoadingArgs("Loading Plugins"));
			// With no Plugins folder the plugin list stays empty and loading still counts as a
			// success.
			if (!Directory.Exists("Plugins"))
				return Result.FromSuccess();

			// Any path containing "ref" anywhere is skipped, not only a folder with that name.
			var pluginFiles = Directory.EnumerateFiles("Plugins", "*.dll", SearchOption.AllDirectories).Where(o => !o.Contains("ref")).ToList();
			// ToList forces the lazy CreatePlugins, so every assembly is loaded and every plugin
			// built right here.
			_plugins = pluginFiles.SelectMany(pluginPath => CreatePlugins(LoadPlugin(pluginPath), client, acmGui)).ToList();

			var settings = await AppSetting.LoadSettingAsync<PluginSettings>();
			if (_plugins is null)
				return Result.FromSuccess();
			foreach (var p in _plugins)
			{
				OnPluginLoading(this, new PluginLoadingArgs($"Loading {p.FriendlyName}..."));
				// Gives control back briefly between plugins, so progress messages can be raised
				// one by one.
				await Task.Delay(10);
				var foundSettings = settings.StoredPluginSettings.FirstOrDefault(o => o.Name == p.Name);

				// Saved settings are matched by Name; a plugin with no saved entry falls back to
				// IsEnabledByDefault, and a search source with no saved entry is enabled.
				p.IsEnabled = foundSettings?.IsEnabled ?? p.IsEnabledByDefault;
				foreach (var searchSource in p.PluginSearchSources)
					searchSource.Enabled = foundSettings?.PluginSearchSources.FirstOrDefault(o => o.Id == searchSource.Id)?.Enabled ?? true;

				// Every plugin gets the handler once; it passes numbers on while the plugin is
				// enabled, at startup or later through EnablePlugin, which copies the numbers the
				// plugin already holds.
				p.OutboundCallerIdNumbers.CollectionChanged += (sender, e) =>
				{
					if (!p.IsEnabled)
						return;
					switch (e.Action)
					{
						case NotifyCollectionChangedAction.Add when e.NewItems != null:
							foreach (OutboundCallerIdNumber newItem in e.NewItems)
							{
								newItem.PluginId = p.PluginId;
								OutboundCallerIdNumbers.Add(newItem);
							}
							break;
						case NotifyCollectionChangedAction.Remove when e.OldItems != null:
							foreach (OutboundCallerIdNumber oldItem in e.OldItems)
								OutboundCallerIdNumbers.Remove(oldItem);
							break;
						// A Replace, Move or Reset carries no reliable item lists here, so
						// this plugin's numbers in the combined list are replaced by the ones it
						// now holds.
						case NotifyCollectionChangedAction.Replace:
						case NotifyCollectionChangedAction.Move:
						case NotifyCollectionChangedAction.Reset:
							RemoveCallerIds(p.PluginId);
							AddCallerIds(p);
							break;
					}
				};
				// Disabled plugins are built but not started until EnablePlugin is called.
				if (p.IsEnabled)
					p.Start();
			}

			return Result.FromSuccess();
		}

		/// <summary>
		/// Copies the numbers the plugin holds into the combined list, tagged with its id.
		/// </summary>
		private void AddCallerIds(IPlugin p)
		{
			foreach (var obn in p.OutboundCallerIdNumbers)
			{
				obn.PluginId = p.PluginId;
				OutboundCallerIdNumbers.Add(obn);
			}
		}

		/// <summary>
		/// Copies the matches into a list first, since removing items while enumerating the
		/// collection itself would throw.
		/// </summary>
		private void RemoveCallerIds(Guid pluginId)
		{
			foreach (var number in OutboundCallerIdNumbers.Where(o => o.PluginId == pluginId).ToList())
				OutboundCallerIdNumbers.Remove(number);
		}

		/// <summary>
		/// Each file gets its own PluginLoadContext, and the assembly is loaded by the file name
		/// without its extension.
		/// </summary>
		static Assembly LoadPlugin(string relativePath)
		{
			Console.WriteLine("Loading commands from: " + relativePath);
			PluginLoadContext loadContext = new PluginLoadContext(relativePath);
			return loadContext.LoadFromAssemblyName(new AssemblyName(Path.GetFileNameWithoutExtension(relativePath)));
		}


		/// <summary>
		/// Only types that list IPlugin among their interfaces are built, and each needs a
		/// constructor taking the AMI client and the GUI, else Activator throws.
		/// </summary>
		static IEnumerable<IPlugin> CreatePlugins(Assembly assembly, IAMIClient amiClient,  IAsteriskCallManagerGUI asteriskCallManagerGui)
		{
			foreach (Type type in assembly.GetTypes())
			{
				if (type.GetInterfaces().Contains(typeof(IPlugin)))
				{
					if (Activator.CreateInstance(type, amiClient, asteriskCallManagerGui) is IPlugin result)
					{
						yield return result;
					}
				}
			}
		}
		#endregion

        public IEnumerable<IPlugin> GetPlugins()
        {
			return _plugins;
        }

        public IPlugin GetPlugin(string pluginName)
        {
			return _plugins.FirstOrDefault(p => p.Name == pluginName);
        }

        /// <summary>
        /// Stops the plugin, drops its numbers from the combined list and saves the new enable
        /// flag.
        /// </summary>
        public async void DisablePlugin(IPlugin p)
        {
			if (p is null)
				return;

			p.Stop();
			p.IsEnabled = false;
			RemoveCallerIds(p.PluginId);
			await SaveToDiskAsync();
		}

        /// <summary>
        /// Starts the plugin before adding its current numbers; changes that came while it was
        /// disabled were ignored by its handler, so this copy brings them in.
        /// </summary>
        public async void EnablePlugin(IPlugin p)
        {
			if (p is null)
				return;

			p.Start();
			p.IsEnabled = true;
			AddCallerIds(p);
			await SaveToDiskAsync();
		}

        /// <summary>
        /// Writes the settings of every loaded plugin, not only the one that changed.
        /// </summary>
        public async Task SaveToDiskAsync()
        {
			var pluginSettings = new PluginSettings();
			pluginSettings.AddPlugins(_plugins);
			await pluginSettings.SaveToDiskAsync();
		}

        public UserControl ShowPluginSettings(IPlugin p)
        {
			if (p is null)
				return null;

			return p.SettingsUserControl;
        }

        /// <summary>
        /// Only enabled and running plugins hear about the new selection.
        /// </summary>
        public void FocusedObjectChanged(IAsteriskCall call)
        {
			_plugins.Where(p => p.IsEnabled && p.IsRunning).ToList().ForEach(p =>
			{
				p.OnSelectedCallChanged(call);
			});
        }

        /// <summary>
        /// Plugins returning no toolbar are left out of the list.
        /// </summary>
        public List<ToolBar> GetRolodexToolbars()
        {
			return _plugins.Where(p => p.IsEnabled && p.IsRunning)?.Select(plugin => plugin.GetDockableToolbar()).Where(o => o is not null).ToList();
		}
        public List<ToolBar> GetCallDetailToolbars()
        {
			return _plugins.Where(p => p.IsEnabled && p.IsRunning)?.ToList()?.Select(plugin => plugin.GetCallDetailToolbar()).Where(o => o is not null).ToList();
		}

		/// <summary>
		/// Clears earlier results, then cancels any lookup still running for the same call before
		/// starting its own.
		/// </summary>
		private async void FindCallerIdContacts(ICall call)
		{
			call.CallerIdLookupResults.Clear();
			CancellationTokenSource cts = new CancellationTokenSource();
			callerIdLookupCTS.TryGetValue(call, out var tokenSource);
			tokenSource?.Cancel();
			callerIdLookupCTS[call] = cts;
			
			try
			{
				await foreach (var result in SearchCallerId(call, cts.Token))
				{
					// The first result is selected while it is the only one; once more arrive, the
					// selection is cleared unless the user has chosen one.
					if (call.CallerIdLookupResults.Count == 0)
						call.SelectedCallerIdLookupResult = result;
					if (call.CallerIdLookupResults.Count > 0 && !call.HasUserSelectedCallerId)
						call.SelectedCallerIdLookupResult = null;

					call.CallerIdLookupResults.Add(result);
				}
			}
			catch (OperationCanceledException) { }
			finally
			{
				// Removes the entry only if it still holds this run's source, so a newer lookup's
				// source is not dropped.
				if (callerIdLookupCTS.TryGetValue(call, out var currentSource) && currentSource == cts)
					callerIdLookupCTS.Remove(call);
			}
		}

		public async IAsyncEnumerable<CallerIdLookupResult> SearchCallerId(ICall call, [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken cancellationToken = default)
        {
			// Non-digit characters are stripped; no digits at all, or a feature code, ends the
			// search with no results.
			var cleanedCallerId = Utils.GetDigitsOnly(call.CallerIdNum);
			if (string.IsNullOrWhiteSpace(cleanedCallerId) || call.IsFeatureCode)
				yield break;

			var results = new List<Task<ObservableCollection<CallerIdLookupResult>>>();
			foreach (var plugin in _plugins.Where(p => p.IsEnabled && p.IsRunning))
				results.AddRange(plugin.PluginSearchSources.Where(o => o.Enabled).Select(s => Task.Run(async () =>
				{
					var lookupResults = await plugin.LookupCallerId(cleanedCallerId, s);
					foreach (var result in lookupResults)
						result.ContactSearchSource = s;

					return lookupResults;
				}, cancellationToken)));

			while (results.Count > 0)
			{
				// Results are yielded in the order sources finish, not the order they started.
				var completedNumberSearch = await Task.WhenAny(results).WithCancellation(cancellationToken);
				results.Remove(completedNumberSearch);
				// A source whose lookup failed is skipped; the others still report.
				if (completedNumberSearch.IsFaulted)
					continue;
				foreach (var contact in await completedNumberSearch)
					yield return contact;
			}
		}

		/// <summary>
		/// Streams a dialable number result first, then contact results from each enabled search
		/// source.
		/// </summary>
		public async IAsyncEnumerable<ISearchResult> SearchContacts(string searchText, [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken cancellationToken = default)
		{
			if (string.IsNullOrEmpty(searchText))
				yield break;

			// Waits half a second first; cancelling during the wait ends the search with a
			// cancellation exception.
			await Task.Delay(500, cancellationToken);

			var cleanedCallerId = Utils.ConvertToDialable(searchText);
			// When the text has letters, leading 1s are trimmed and the first 10 digits kept, for
			// example "15551234567" gives "5551234567"; fewer than 10 digits left yields no number
			// result.
			if (Regex.IsMatch(searchText, ".*[a-zA-Z].*"))
			{
				var cleanCID = cleanedCallerId.TrimStart('1');
				cleanedCallerId = cleanCID.Length >= 10 ? cleanCID.Substring(0, 10) : string.Empty;
			}

			if (!string.IsNullOrEmpty(cleanedCallerId))
				yield return new NumberSearchResult()
				{
					Score = 999999d,
					Number = Utils.FormatFancyPhoneNumber(cleanedCallerId) ?? string.Empty
				};

			var results = new List<Task<IEnumerable<ISearchResult>>>();
			foreach (var plugin in _plugins.Where(p => p.IsEnabled && p.IsRunning) ?? new List<IPlugin>())
				results.AddRange(plugin.PluginSearchSources.Where(o => o.Enabled).Select(s => Task.Run(async () =>
				{
					var searchResults = await plugin.SearchContactsAsync(searchText, s, cancellationToken);
					foreach (var result in searchResults)
					{
						// Person results get a fuzzy score against the search text; other non-null
						// results get the same fixed high score as the number result.
						if (result is PersonSearchResult personSearchResult)
							result.Score = FuzzySearch.CalculateScore(searchText, personSearchResult);
						else if (result is not null)
							result.Score = 999999d;

						if (result is not null)
							result.ContactSearchSource = s;
					}
					return searchResults;
				})));

			while (results.Count > 0)
			{
				var completedContactSearch = await Task.WhenAny(results);
				results.Remove(completedContactSearch);
				foreach (var contact in await completedContactSearch)
					yield return contact;
			}
		}

        public IEnumerable<PluginSearchSource> GetPluginSearchSources()
        {
			// Includes sources of disabled plugins as well as enabled ones.
			return _plugins.SelectMany(o => o.PluginSearchSources);
		}
    }
}
