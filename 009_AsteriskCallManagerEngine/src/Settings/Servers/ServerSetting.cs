/*
 * Storable form of an AMIServer, with the port kept as text and the feature codes as
 * FeatureCodeSetting entries. The explicit conversion from AMIServer copies every field and
 * converts each feature code. ToServer and the explicit conversion to AMIServer both rebuild a
 * server in the same way, except when FeatureCodeSettings is null. In that case ToServer leaves
 * FeatureCodes as the AMIServer constructor left it, while the operator fills in a copy of
 * DefaultFeatureCodes.Codes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using AsteriskCallManagerPluginAPI;

namespace AsteriskCallManagerEngine.Settings.Servers
{
    [Serializable]
    public class ServerSetting
    {
        public string FriendlyName { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public long Id { get; set; }
        public string Ip { get; set; }
        /// <summary>
        /// Port is kept as text; text that is not a number reads as 5038.
        /// </summary>
        public string Port { get; set; }
        public string Prefix { get; set; }
        public bool IsProvidedByConfig { get; set; }
        public List<FeatureCodeSetting> FeatureCodeSettings { get; set; }

        /// <summary>
        /// server.FeatureCodes must not be null, because its codes are read.
        /// </summary>
        public static explicit operator ServerSetting(AMIServer server)
        {
            var result = new ServerSetting();
            result.FriendlyName = server.FriendlyName;
            result.Username = server.Username;
            result.Password = server.Password;
            result.Prefix = server.Prefix;
            result.Port = server.Port.ToString();
            result.Ip = server.Host;
            result.Id = server.Id;
            result.IsProvidedByConfig = server.IsProvidedByConfig;
            // Each cast calls FeatureCodeSetting's explicit operator, so Description becomes Name.
            result.FeatureCodeSettings = new List<FeatureCodeSetting>(from x in server.FeatureCodes
                                                                      select (FeatureCodeSetting)x);
            return result;
        }

        public AMIServer ToServer()
        {
            var result = new AMIServer();
            result.FriendlyName = this.FriendlyName;
            result.Username = this.Username;
            result.Password = this.Password;
            result.Prefix = this.Prefix;
            // "5060" gives 5060, while null, an empty string or "abc" all give 5038.
            result.Port = int.TryParse(this.Port, out var port) ? port : 5038;
            result.Host = this.Ip;
            result.Id = this.Id;
            result.IsProvidedByConfig = this.IsProvidedByConfig;
            // A null FeatureCodeSettings skips the assignment entirely, so no defaults are applied
            // on this path.
            if (FeatureCodeSettings != null)
                result.FeatureCodes = new ObservableCollection<FeatureCode>(from x in this.FeatureCodeSettings
                                                         select (FeatureCode)x);
            return result;
        }


        public static explicit operator AMIServer(ServerSetting serverSetting)
        {
            var result = new AMIServer();
            result.FriendlyName = serverSetting.FriendlyName;
            result.Username = serverSetting.Username;
            result.Password = serverSetting.Password;
            result.Prefix = serverSetting.Prefix;
            result.Port = int.TryParse(serverSetting.Port, out var port) ? port : 5038;
            result.Host = serverSetting.Ip;
            result.Id = serverSetting.Id;
            result.IsProvidedByConfig = serverSetting.IsProvidedByConfig;
            if (serverSetting.FeatureCodeSettings != null)
                result.FeatureCodes = new ObservableCollection<FeatureCode>(from x in serverSetting.FeatureCodeSettings
                                                         select (FeatureCode)x);
            else
                result.FeatureCodes = new ObservableCollection<FeatureCode>(DefaultFeatureCodes.Codes);

            return result;
        }
    }
}
