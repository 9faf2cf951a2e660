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
}
