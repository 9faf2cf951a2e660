using AsteriskCallManager.Commands;
using AsteriskCallManager.Windows;
using AsteriskCallManagerPluginAPI;

using System.ComponentModel.DataAnnotations;

namespace AsteriskCallManager
{
    /// <summary>
    /// Interaction logic for ServerAddEditWindow.xaml
    /// </summary>
    public partial class ServerAddEditWindow : CustomWindow
    {
        public ServerAddEditWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A PasswordBox cannot bind, so the secret is copied in when the window loads and back on
        /// every change.
        /// </summary>
        private void This_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            PasswordBox.Password = (DataContext as ServerAddEditWindowViewModel)?.Password ?? "";
        }

        private void PasswordBox_PasswordChanged(object sender, System.Windows.RoutedEventArgs e)
        {
            if (DataContext is ServerAddEditWindowViewModel viewModel)
                viewModel.Password = PasswordBox.Password;
        }
    }

    public class ServerAddEditWindowViewModel : ObservableObject
    {
        private readonly IServerManager _serverManager;

        public ServerAddEditWindowViewModel(IServerManager serverManager)
        {
            _serverManager = serverManager;
        }

        /// <summary>
        /// A null Server adds a new server to the list; otherwise the fields are written back to
        /// it. Either way the list is saved and the window closed.
        /// </summary>
        public DelegateParameterCommand<System.Windows.Window> SaveCommand => new(async (window) =>
        {
            // Every field must be non-blank and Port must be positive. Otherwise the command does
            // nothing, with no message to the user. The [Required] attributes are not what
            // enforces this.
            if (!string.IsNullOrWhiteSpace(FriendlyName) && !string.IsNullOrWhiteSpace(Host) && Port > 0 && !string.IsNullOrWhiteSpace(Password) && !string.IsNullOrWhiteSpace(Username))
            {
                if (Server == null)
                    _serverManager.Servers.Add(ToServer());
                else
                    SaveTo(Server);
                await _serverManager.SaveToDiskAsync();
                window?.Close();
            }
        });

        /// <summary>
        /// Copies the server fields in. Prefix may be null.
        /// </summary>
        public void FromServer(AMIServer server)
        {
            FriendlyName = server.FriendlyName;
            Host = server.Host;
            Port = server.Port;
            Username = server.Username;
            Password = server.Password;
            Prefix = server.Prefix;
        }

        /// <summary>
        /// Builds a new AMIServer with SaveTo, so this mapping and SaveTo stay identical.
        /// </summary>
        public AMIServer ToServer()
        {
            var server = new AMIServer();
            SaveTo(server);
            return server;
        }

        /// <summary>
        /// Overwrites every mapped field on the given server, including Prefix even when it is
        /// null.
        /// </summary>
        public void SaveTo(AMIServer server)
        {
            server.FriendlyName = FriendlyName;
            server.Host = Host;
            server.Port = Port;
            server.Username = Username;
            server.Password = Password;
            server.Prefix = Prefix;
        }

        public AMIServer Server { get; set; }

        [Required]
        public string FriendlyName { get; set; }

        [Required]
        public string Username { get; set; }

        [Required]
        public string Password { get; set; }

        [Required]
        public string Host { get; set; }

        /// <summary>
        /// The field starts at 5038 so a new server has a port filled in.
        /// </summary>
        [Required]
        public int Port { get; set; } = 5038;

        public string Prefix { get; set; }
    }
}
