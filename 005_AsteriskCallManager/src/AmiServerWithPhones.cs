using System.Collections.Generic;
using AsteriskCallManagerPluginAPI;

namespace AsteriskCallManager
{
    /// <summary>
    /// An AMI server together with the phones configured on it.
    /// </summary>
    internal class AmiServerWithPhones : AMIServer
    {
        /// <summary>
        /// Phones for this server from the config file; their Ids are matched against the phone
        /// manager.
        /// </summary>
        public List<Phone> Phones { get; set; }
    }
}
