using System.Collections.Generic;

namespace AsteriskCallManager
{
    /// <summary>
    /// The server configuration as read from the application config file.
    /// </summary>
    internal class ServerConfig
    {
        /// <summary>
        /// Null when the JSON lacks the key; LoadFromConfigurationAsync then throws when it looks
        /// up servers.
        /// </summary>
        public List<AmiServerWithPhones> Servers { get; set; }
        /// <summary>
        /// These flags mirror the ServerManager properties but nothing copies them across.
        /// </summary>
        public bool PreventAdding { get; set; }
        public bool PreventAutoUpdate { get; set; }
        public string QueueLoginFeatureCode { get; set; }
        public string QueueLogoutFeatureCode { get; set; }
    }
}
