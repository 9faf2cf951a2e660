using AsteriskCallManagerPluginAPI;
using AsteriskCallManagerPluginAPI.Events;
using AsteriskCallManagerPluginAPI.Extensibility;
using AsteriskCallManagerPluginAPI.SearchResults;
using ObleLia.Model.Api2Client;
using ObleLia.Models;
using ObleLia.Settings;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Controls;

namespace ObleLia
{
    using System.Runtime.CompilerServices;

    /// <summary>
    /// The groups own plugin
    /// </summary>
    /// <seealso cref="AsteriskCallManagerPluginAPI.CallManagerPlugin" />
    public partial class ObleLia : CallManagerPlugin
    {
        /// <summary>
        /// The name of the plugin.
        /// </summary>
        /// <value></value>
        public override string Name => AppConstants.PLUGIN_NAME;

        /// <summary>
        /// The version of the plugin
        /// </summary>
        /// <value></value>
        public override string Version => MasterLogger.GetVersion(Assembly.GetExecutingAssembly(), Path.Combine(LocalSettingsFolderPath, Name) + ".log");

        /// <summary>
        /// The author of the plugin.
        /// </summary>
        /// <value></value>
        public override string Author => AppConstants.PLUGIN_AUTHOR;

        /// <summary>
        /// A friendly name shown in the UI instead of the long end to end plugin name
        /// </summary>
        /// <value></value>
        public override string FriendlyName => AppConstants.PLUGIN_FRIENDLY_NAME;

        /// <summary>
        /// A description of the plugin
        /// </summary>
        /// <value></value>
        public override string Description => AppConstants.PLUGIN_DESCRIPTION;

        /// <summary>
        /// Gets the settings user control.
        /// </summary>
        /// <value></value>
        public override UserControl SettingsUserControl { get => settingsUserControlLazy.Value; }

        /// <summary>
        /// Available contact search sources
        /// </summary>
        /// <value></value>
        public override List<PluginSearchSource> PluginSearchSources => new List<PluginSearchSource> { PluginSearchSource.Groups };

        /// <summary>
        /// Starts the plugin.
        /// </summary>
        protected override async void StartPlugin()
        {
            // StartPlugin is async void, so the host does not wait for the token update; control
            // returns to it at the first await.
            MasterLogger.Log(AppConstants.STARTING_PLUGIN);
            var result = await JwtTokenManager.UpdateTokenResultAsync();
        }

        ///<inheritdoc/>
        protected override void StopPlugin()
        {
        }

        /// <summary>
        /// Gets the search results for the given search string and requested search source.
        /// </summary>
        /// <param name="searchString">The search string.</param>
        /// <param name="requestedSearchSource">The requested search source.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns></returns>
        public override async Task<IEnumerable<ISearchResult>> SearchContactsAsync(string searchString, PluginSearchSource requestedSearchSource, CancellationToken cancellationToken = default)
        {
            // requestedSearchSource is not passed on, so every search goes through ClientSearch.
            var result = await ClientSearch(searchString, cancellationToken);
            return result;
        }

        /// <summary>
        /// Looks up the caller id.
        /// </summary>
        /// <param name="callerIdnum">Known number that the call is coming in on.
        /// pass to plugin</param>
        /// <param name="requestedSearchSource">The requested search source.</param>
        /// <returns></returns>
        public override async Task<ObservableCollection<CallerIdLookupResult>> LookupCallerId(string callerIdnum, PluginSearchSource requestedSearchSource)
        {
            // requestedSearchSource is ignored here too; only the number is used for the lookup.
            return await ClientLookup(callerIdnum);
        }

        /// <summary>
        /// Retrieve the collection of OutboundCallerId's
        /// </summary>
        /// <returns></returns>
        public async Task GetOutboundNumberGroupsAsync()
        {
            List<OutboundCallerId> groups = await ClientOutboundCallerIDs();
        }

    }
}
