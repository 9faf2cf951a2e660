using System.Collections.ObjectModel;
using System.Windows;

namespace AsteriskCallManager
{
    /// <summary>
    /// The ServersManagerWindowViewModel class.
    /// </summary>
    public class ServersManagerWindowViewModel
    {
        /// <summary>
        /// Read-only reference; callers fill or clear this same collection so bindings keep
        /// tracking it.
        /// </summary>
        public ObservableCollection<ServerListItemViewModel> Servers { get; } = new();
        /// <summary>
        /// Takes the owning window as its parameter so dialogs opened from it can be given an
        /// owner.
        /// </summary>
        public AsteriskCallManager.Commands.DelegateParameterCommand<Window> AddServerCommand { get; }
    }
}
