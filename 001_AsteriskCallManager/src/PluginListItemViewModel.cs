/*
 * Wraps one plugin for display in a plugin list. It exposes a command that opens the plugin's
 * settings in a modal window owned by the given window, and commands that enable or disable the
 * plugin through the plugin manager.
 */
using AsteriskCallManager.Commands;
using AsteriskCallManager.PluginManager;
using AsteriskCallManagerPluginAPI;
using AsteriskCallManagerPluginAPI.Commands;
using System.Windows;

namespace AsteriskCallManager
{
    public class PluginListItemViewModel : ObservableObject
    {
        private IPlugin _plugin;

        public DelegateParameterCommand<Window> EditPluginCommand { get; private set; }
        
        public DelegateCommand EnablePluginCommand { get; private set; }
        
        public DelegateCommand DisablePluginCommand { get; private set; }


        public PluginListItemViewModel(IPlugin plugin, IPluginManager pluginManager)
        {
            _plugin = plugin;
            // The command returns quietly when there is no plugin or the manager supplies no
            // settings control, so a plugin without a settings control shows no window.
            EditPluginCommand = new DelegateParameterCommand<Window>(window =>
            {
                if (_plugin is null)
                    return;

                var pluginSettingsUserControl = pluginManager.ShowPluginSettings(_plugin);
                if (pluginSettingsUserControl is null)
                    return;
                
                var pluginSettingsContainerWindow = new PluginSettingsContainerWindow
                {
                    Content = pluginSettingsUserControl,
                    Title = _plugin.FriendlyName + " Settings",
                    Owner = window,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                    SizeToContent = SizeToContent.WidthAndHeight,
                    DataContext = new PluginSettingsContainerWindowViewModel()
                };
                // This is assigned before ShowDialog because ShowDialog blocks until the window
                // closes, so the plugin can reach its window while it is open.
                _plugin.SettingsWindow = pluginSettingsContainerWindow;
                pluginSettingsContainerWindow.ShowDialog();
            });
            // These lambdas read _plugin when they run, so after the Plugin property is replaced
            // they act on the new plugin.
            EnablePluginCommand = new DelegateCommand(() => { pluginManager.EnablePlugin(_plugin); });
            DisablePluginCommand = new DelegateCommand(() => { pluginManager.DisablePlugin(_plugin); });
        }

        public IPlugin Plugin
        {
            get => _plugin;
            set => this.SetField(ref _plugin, value);
        }
    }
}
