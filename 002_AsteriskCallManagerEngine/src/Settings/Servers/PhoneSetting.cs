/*
 * Serializable form of a Phone in which the server object is replaced by its GetHash value.
 * ToPhone looks that value up again among the servers it is given. All other properties are copied
 * unchanged in both directions.
 */
using AsteriskCallManagerPluginAPI;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AsteriskCallManagerEngine.Settings.Servers
{
    [Serializable]
    public class PhoneSetting
    {
        public string Name { get; set; }
        public string Extension { get; set; }
        public PhoneProtocols Protocol { get; set; }
        public string ServerHash { get; set; }
        public bool AutoConnect { get; set; }
        public long Id { get; set; }
        public bool IsProvidedByConfig { get; set; }

        /// <summary>
        /// A phone with no server stores an empty string as its hash instead of calling GetHash.
        /// </summary>
        public static explicit operator PhoneSetting(Phone phone)
        {
            return new PhoneSetting
            {
                Extension = phone.Extension,
                Name = phone.Name,
                Protocol = phone.Protocol,
                ServerHash = phone.Server == null ? "" : phone.Server.GetHash(),
                AutoConnect = phone.AutoConnect,
                Id = phone.Id,
                IsProvidedByConfig = phone.IsProvidedByConfig
            };
        }

        /// <summary>
        /// Picks the first server whose GetHash equals ServerHash. With no match, or an empty
        /// servers sequence, Server is left null, while a null servers argument makes
        /// FirstOrDefault throw.
        /// </summary>
        public Phone ToPhone(IEnumerable<AMIServer> servers)
        {
            return new Phone
            {
                Extension = Extension,
                Name = Name,
                Protocol = Protocol,
                AutoConnect = AutoConnect,
                Id = Id,
                Server = servers.FirstOrDefault(o => o.GetHash() == ServerHash),
                IsProvidedByConfig = IsProvidedByConfig
            };
        }
    }
}
