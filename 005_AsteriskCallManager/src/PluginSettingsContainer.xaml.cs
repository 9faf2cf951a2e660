using AsteriskCallManager.Commands;
using AsteriskCallManagerPluginAPI;
using System.Windows;

namespace AsteriskCallManager
{
    /// <summary>
    /// Interaction logic for PluginSettingsContainer.xaml
    /// </summary>
    public partial class PluginSettingsContainerWindow
    {
        public PluginSettingsContainerWindow() : base()
        {
            InitializeComponent();
        }
    }

    public class PluginSettingsContainerWindowViewModel : ObservableObject
    {
        /// <summary>
        /// Sends the closing window itself as the message so listeners can tell which settings
        /// window closed.
        /// </summary>
        public DelegateParameterCommand<Window> OnWindowClosed => new((window) =>
        {
            MessengerInstance.Send(window);
        });
    }
}
