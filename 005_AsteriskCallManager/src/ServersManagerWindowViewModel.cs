using System.Collections.ObjectModel;
using System.Windows;
using AsteriskCallManagerPluginAPI;

namespace AsteriskCallManager
{
    /// <summary>
    /// The ServersManagerWindowViewModel class.
    /// </summary>
    public class ServersManagerWindowViewModel
    {
        /// <summary>
        /// Read-only reference; it is kept in step with the server manager's Servers, so adding or
        /// removing a server there updates this same collection and the bindings keep tracking it.
        /// </summary>
        public ObservableCollection<ServerListItemViewModel> Servers { get; }
        /// <summary>
        /// Takes the owning window as its parameter so dialogs opened from it can be given an
        /// owner.
        /// </summary>
        public AsteriskCallManager.Commands.DelegateParameterCommand<Window> AddServerCommand { get; }

        public ServersManagerWindowViewModel(IServerManager serverManager, IWindowManager windowManager)
        {
            Servers = new MappedObservableCollection<AMIServer, ServerListItemViewModel>(o => new ServerListItemViewModel(o, serverManager, windowManager), serverManager.Servers).TargetCollection;

            // A null Server puts the add/edit window in add mode.
            AddServerCommand = new AsteriskCallManager.Commands.DelegateParameterCommand<Window>(window =>
            {
                var serverAddEditWindow = windowManager.CreateWindow<ServerAddEditWindow>();
                serverAddEditWindow.Owner = window;
                serverAddEditWindow.DataContext = new ServerAddEditWindowViewModel(serverManager);
                serverAddEditWindow.ShowDialog();
            });
        }
    }
}
