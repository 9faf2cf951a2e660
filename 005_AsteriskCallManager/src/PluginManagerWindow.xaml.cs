using AsteriskCallManagerPluginAPI;
using System.Collections.ObjectModel;
using System.Windows.Controls;

namespace AsteriskCallManager
{
    /// <summary>
    /// A window to wrap the Plugin Manager user control so it can be hosted independently
    /// </summary>
    public partial class PluginManagerWindow
    {
        public PluginManagerWindow()
        {
            InitializeComponent();
        }
    }
}
