using System;
using System.Collections.Generic;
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
        public string Ip { get; set; }
        /// <summary>
        /// Port is kept as text and copied unchanged in both directions.
        /// </summary>
        public string Port { get; set; }
        public string Prefix { get; set; }
        public bool IsProvidedByConfig { get; set; }
        /// <summary>
        /// Null means no codes were saved, and the two conversions to AMIServer handle that
        /// differently.
        /// </summary>
        public List<FeatureCodeSetting> FeatureCodeSettings { get; set; }

        /// <summary>
        /// IsProvidedByConfig is not copied here and stays false. server.FeatureCodes must not be
        /// null, because its Codes are read.
        /// </summary>
        public static explicit operator ServerSetting(AMIServer server)
        {
            var result = new ServerSetting();
            result.FriendlyName = server.FriendlyName;
            result.Username = server.Username;
            result.Password = server.Password;
            result.Prefix = server.Prefix;
            result.Port = server.Port;
            result.Ip = server.Ip;
            result.FeatureCodeSettings = new List<FeatureCodeSetting>(from x in server.FeatureCodes.Codes
                                                                      select (FeatureCodeSetting)x);
            return result;
        }

        /// <summary>
        /// When FeatureCodeSettings is null, the server keeps whatever FeatureCodes AMIServer
        /// starts with. The explicit cast below loads DefaultFeatureCodes instead.
        /// </summary>
        public AMIServer ToServer()
        {
            var result = new AMIServer();
            result.FriendlyName = this.FriendlyName;
            result.Username = this.Username;
            result.Password = this.Password;
            result.Prefix = this.Prefix;
            result.Port = this.Port;
            result.Ip = this.Ip;
            result.IsProvidedByConfig = this.IsProvidedByConfig;
            if (FeatureCodeSettings != null)
                result.FeatureCodes = FeatureCodes.Load((from x in this.FeatureCodeSettings
                                                         select (FeatureCode)x));
            return result;
        }


        public static explicit operator AMIServer(ServerSetting serverSetting)
        {
            var result = new AMIServer();
            result.FriendlyName = serverSetting.FriendlyName;
            result.Username = serverSetting.Username;
            result.Password = serverSetting.Password;
            result.Prefix = serverSetting.Prefix;
            result.Port = serverSetting.Port;
            result.Ip = serverSetting.Ip;
            result.IsProvidedByConfig = serverSetting.IsProvidedByConfig;
            if (serverSetting.FeatureCodeSettings != null)
                result.FeatureCodes = FeatureCodes.Load((from x in serverSetting.FeatureCodeSettings
                                                         select (FeatureCode)x));
            else
                result.FeatureCodes = FeatureCodes.Load(DefaultFeatureCodes.Codes);

            return result;
        }
    }
}
