/*
 * Supplies the close command for the plugin settings window, which clears the window's content so
 * the plugin's settings control is detached from the closed window.
 */
using AsteriskCallManager.Commands;
using AsteriskCallManagerPluginAPI;
using System.Windows;

namespace AsteriskCallManager
{
    public class PluginSettingsContainerWindowViewModel : ObservableObject
    {
        public DelegateParameterCommand<Window> OnWindowClosed { get; private set; }


        public PluginSettingsContainerWindowViewModel()
        {
            OnWindowClosed = new DelegateParameterCommand<Window>(window =>
            {
                if(window is not null)
                    window.Content = null;
            });
        }
    }
}
