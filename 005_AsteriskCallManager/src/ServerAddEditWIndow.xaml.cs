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
    }

    public class ServerAddEditWindowViewModel : ObservableObject
    {
        public DelegateParameterCommand<System.Windows.Window> SaveCommand => new((window) =>
        {
            // Every field must be non-blank and Port must be positive. Otherwise the command does
            // nothing, with no message to the user. The [Required] attributes are not what
            // enforces this.
            if (!string.IsNullOrWhiteSpace(FriendlyName) && !string.IsNullOrWhiteSpace(Host) && Port > 0 && !string.IsNullOrWhiteSpace(Password) && !string.IsNullOrWhiteSpace(Username))
            {
                MessengerInstance.Send(this);
            }
        });

        /// <summary>
        /// Copies the server fields in. Host maps to AMIFQDN, and Prefix may be null.
        /// </summary>
        public void FromServer(AMIServer server)
        {
            FriendlyName = server.FriendlyName;
            Host = server.AMIFQDN;
            Port = server.AMIPort;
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
            server.AMIFQDN = Host;
            server.AMIPort = Port;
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
