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

    /// <summary>
    /// The view model for the usercontrol that lists loaded plugins and gives the
    /// user access to Enable/Disable them easily. This enables system integrators
    /// to disable plugin features within the end customer environment. You could,
    /// for example, disable an "AddPlugin" that would allow them to be added. This
    /// would especially be useful for users in retail call centers.
    ///
    /// Another easy one would be to offer Plugins that create columns for the result
    /// screen. The older Vici Plugin does this to show drop status of calls, for example.
    /// </summary>
    public class PluginManagerWindowViewModel : ObservableObject
    {
        /// <summary>
        /// A list of plugins to be displayed in the list. Retrieved by the caller and assigned to the view.
        /// </summary>
        public ObservableCollection<PluginListItemViewModel> Plugins { get; set; } = new();
    }
}
