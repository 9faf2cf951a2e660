using AsteriskCallManagerPluginAPI;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using System.Windows.Controls;

namespace AsteriskCallManager
{
    /// <summary>
    /// Interaction logic for SearchOptionsUserControl.xaml
    /// </summary>
    public partial class SearchSourceOptionsUserControl : UserControl
    {
    }

    public class SearchSourceOptionsUserControlViewModel : ObservableObject
    {
        public SearchSourceOptionsUserControlViewModel()
        {
            // Only a PluginSearchSource is applied, and it replaces the source set with just that
            // one. Any other argument is ignored.
            CheckboxClickedCommand = new((plugin) =>
            {
                if (plugin is AsteriskCallManagerPluginAPI.PluginSearchSource)
                {
                    PluginManager.PluginComposedSearchSource.SetPluginSearchSources(new[] { plugin as AsteriskCallManagerPluginAPI.PluginSearchSource });
                }
            });
        }

        /// <summary>
        /// Each instance of this view model creates its own PluginManager, separate from any other
        /// instance.
        /// </summary>
        public AsteriskCallManager.PluginManager.IPluginManager PluginManager { get; } = new AsteriskCallManager.PluginManager.PluginManager();

        #region Commands

        public AsteriskCallManagerPluginAPI.Commands.DelegateCommand CheckboxClickedCommand { get; set; }

        #endregion Commands

        public IEnumerable<AsteriskCallManagerPluginAPI.PluginSearchSource> PluginSearchSources { get; set; }

        /// <summary>
        /// Persists the search sources through this view model's own PluginManager.
        /// </summary>
        public async Task Save()
        {
            await PluginManager.SaveSearchSourcesToDisk();
        }

        public delegate void SelectionChangedEventHandler();

        public event SelectionChangedEventHandler SelectionChangedEvent;
    }
}
