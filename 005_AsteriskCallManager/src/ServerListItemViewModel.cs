/*
 * Wraps one AMI server as a row of the server list and gives it commands to remove or edit it.
 * Removing takes the server out of the server manager's collection and then saves that collection
 * to disk. Editing builds an add/edit view model filled from the server, creates the window
 * through the window manager and shows it modally over the window passed as the command parameter.
 */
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
        public DelegateCommand RemoveServerCommand { get; } 
        public AsteriskCallManager.Commands.DelegateParameterCommand<System.Windows.Window> EditServerCommand { get; }
        public AsteriskCallManager.Commands.DelegateParameterCommand<System.Windows.Window> OpenFeatureCodeWindowCommand { get; }

        public AMIServer Server { get; set; }

        /// <summary>
        /// Servers provided by a plug-in or by ServerConfig.ini are not the user's to edit or
        /// remove; both are rebuilt from their source.
        /// </summary>
        public ServerListItemViewModel(AMIServer server, IServerManager serverManager, IWindowManager windowManager)
        {
            Server = server;

            // Both commands read the Server property when they run rather than capturing the
            // constructor argument. Reassigning Server therefore changes which server they act on
            // and how they answer CanExecute.
            RemoveServerCommand = new DelegateCommand(() => !Server.IsProvidedByPlugin && !Server.IsProvidedByConfig, async () =>
            {
                serverManager.Servers.Remove(Server);
                // The save comes after the removal so the file written no longer contains this
                // server.
                await serverManager.SaveToDiskAsync();
            });

            EditServerCommand = new AsteriskCallManager.Commands.DelegateParameterCommand<System.Windows.Window>(_ => !Server.IsProvidedByPlugin && !Server.IsProvidedByConfig, window =>
            {
                var serverAddEditWindowViewModel = new ServerAddEditWindowViewModel(serverManager) { Server = Server };
                serverAddEditWindowViewModel.FromServer(Server);
                var serverAddEditWindow = windowManager.CreateWindow<ServerAddEditWindow>();
                // Owner ties the modal dialog to the window that raised the command.
                serverAddEditWindow.Owner = window;
                serverAddEditWindow.DataContext = serverAddEditWindowViewModel;
                serverAddEditWindow.ShowDialog();
            });
        }
    }
}
