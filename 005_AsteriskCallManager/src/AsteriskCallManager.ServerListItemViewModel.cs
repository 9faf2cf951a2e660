using System.Windows.Controls;
using AsteriskCallManagerPluginAPI;
using AsteriskCallManagerPluginAPI.Commands;

namespace AsteriskCallManager
{
    /// <summary>
    /// The ServerListItemViewModel class.
    /// </summary>
    public class ServerListItemViewModel : ObservableObject
    {
        /// <summary>
        /// Removes this entry's server from the list.
        /// </summary>
        public DelegateCommand RemoveServerCommand { get; } 
        /// <summary>
        /// Both window commands take the window that should own the dialog they open.
        /// </summary>
        public AsteriskCallManager.Commands.DelegateParameterCommand<System.Windows.Window> EditServerCommand { get; }
        public AsteriskCallManager.Commands.DelegateParameterCommand<System.Windows.Window> OpenFeatureCodeWindowCommand { get; }

        /// <summary>
        /// The server setting shown and edited by this list entry.
        /// </summary>
        public AMIServer Server { get; set; }
    }
}
