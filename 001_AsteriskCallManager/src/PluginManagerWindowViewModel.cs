/*
 * Builds the list the plugin manager window shows, wrapping each plugin from the manager in a list
 * item view model that shares the same manager.
 */
using AsteriskCallManager.PluginManager;
using AsteriskCallManagerPluginAPI;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using AsteriskCallManagerPluginAPI.Commands;

namespace AsteriskCallManager
{
    public class PluginManagerWindowViewModel : ObservableObject
    {
        private ObservableCollection<PluginListItemViewModel> _plugins = new ObservableCollection<PluginListItemViewModel>();

        public PluginManagerWindowViewModel(IPluginManager pluginManager)
        {
            // A null result from GetPlugins yields an empty collection instead of a null list.
            Plugins = pluginManager.GetPlugins()?.Select(o => new PluginListItemViewModel(o, pluginManager)).ToObservableCollection() ??
                      new ObservableCollection<PluginListItemViewModel>();
        }

        public ObservableCollection<PluginListItemViewModel> Plugins
        {
            get => _plugins;
            set => this.SetField(ref _plugins, value);
        }

    }
}
