/*
 * Contract for the plug-in host. Started with the AMI client, the GUI and the container, it lists,
 * enables and disables plug-ins and saves that state. It also hands out their settings pages and
 * toolbars, passes on the focused call, and returns caller ID and contact search results from the
 * plug-ins.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Controls;
using AsteriskCallManagerPluginAPI;
using AsteriskCallManagerPluginAPI.SearchResults;
using Unity;

namespace AsteriskCallManager.PluginManager
{
    public interface IPluginManager
    {
        event PluginManager.PluginLoadingHandler OnPluginLoading;
        ObservableCollection<OutboundCallerIdNumber> OutboundCallerIdNumbers { get; set; }
        ObservableCollection<OutboundCallerIdNumber> CallerIdOptions { get; set; }
        Task<Result> Start(IAMIClient client, IAsteriskCallManagerGUI acmGui, IUnityContainer unityContainer);
        IEnumerable<IPlugin> GetPlugins();
        IPlugin GetPlugin(string pluginName);
        void DisablePlugin(IPlugin p);
        void EnablePlugin(IPlugin p);
        Task SaveToDiskAsync();
        UserControl ShowPluginSettings(IPlugin p);
        void FocusedObjectChanged(IAsteriskCall call);
        /// <summary>
        /// DockableToolbarViewModel reads this list once, in its constructor.
        /// </summary>
        List<ToolBar> GetRolodexToolbars();
        List<ToolBar> GetCallDetailToolbars();
        /// <summary>
        /// Returned as IAsyncEnumerable, so callers can take results with await foreach as they
        /// come and cancel through the token.
        /// </summary>
        IAsyncEnumerable<CallerIdLookupResult> SearchCallerId(ICall call, CancellationToken cancellationToken = default);
        IAsyncEnumerable<ISearchResult> SearchContacts(string searchText, CancellationToken cancellationToken = default);
        IEnumerable<PluginSearchSource> GetPluginSearchSources();
    }
}
