using System;

namespace AsteriskCallManagerPluginAPI
{
    /// <summary>
    /// Represents a caller id that a call can use.
    /// </summary>
    public class OutboundCallerIdNumber
    {
        /// <summary>
        /// Gets or Sets the display name of the caller id that a phone call will use.
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Gets or Sets the number that a phone call will use
        /// </summary>
        public string Number { get; set; }

        /// <summary>
        /// The Guid of the plugin this came from.
        /// </summary>
        public Guid PluginId { get; set; }
    }
}
