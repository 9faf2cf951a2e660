/*
 * Stored server list kept in Servers.cfg. Servers starts as an empty list, so a fresh instance
 * never holds null here.
 */
using System.Collections.Generic;
using AsteriskCallManagerPluginAPI;

namespace AsteriskCallManagerEngine.Settings.Servers
{
    public class ServerSettings : AppSetting
    {
        public override string FileName
        {
            get
            {
                return "Servers.cfg";
            }
        }

        public List<ServerSetting> Servers { get; set; } = new List<ServerSetting>();
    }
}
