/*
 * Defines what a call-manager plugin exposes: descriptive metadata, optional WPF settings control,
 * window and toolbars, enable and run flags, outbound caller ID numbers, and asynchronous caller
 * ID lookup and contact search. Each lookup or search names one of the plugin's search sources.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using AsteriskCallManagerPluginAPI.Events;
using AsteriskCallManagerPluginAPI.SearchResults;

namespace AsteriskCallManagerPluginAPI
{
    public interface IPlugin
    {
        string Author { get; }
        string Description { get; }
        string FriendlyName { get; }
        bool HasSettingsUserControl { get; }
        UserControl SettingsUserControl { get; }
        Window SettingsWindow { get; set; }
        bool IsEnabled { get; set; }
        bool IsEnabledByDefault { get; set; }
        bool IsRunning { get; set; }
        string Name { get; }
        string Version { get; }
        Guid PluginId { get; }
        ObservableCollection<OutboundCallerIdNumber> OutboundCallerIdNumbers { get; }
        ToolBar GetCallDetailToolbar();
        Task<GetProvidedEndPointsResult> GetProvidedEndPointsAsync();
        ToolBar GetDockableToolbar();
        void OnSelectedCallChanged(IAsteriskCall call);
        List<PluginSearchSource> PluginSearchSources { get; }
        /// <summary>
        /// Unlike SearchContactsAsync, this takes no cancellation token, so callers have no token
        /// to cancel a lookup with.
        /// </summary>
        Task<ObservableCollection<CallerIdLookupResult>> LookupCallerId(string callerIdnum,
            PluginSearchSource requestedSearchSource);
        /// <summary>
        /// The token defaults to CancellationToken.None, which is never cancelled, so callers that
        /// omit it cannot cancel the search through it.
        /// </summary>
        Task<IEnumerable<ISearchResult>> SearchContactsAsync(string searchString, PluginSearchSource requestedSearchSource, CancellationToken cancellationToken = default(CancellationToken));
        void Start();
        void Stop();
    }
}
