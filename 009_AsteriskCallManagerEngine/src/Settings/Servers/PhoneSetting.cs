/*
 * Storable form of a Phone that refers to its server by a hash string instead of holding a
 * reference. The explicit conversion records phone.Server.GetHashString(). ToPhone searches the
 * given servers for one whose hash matches and returns null when none does.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AsteriskCallManagerPluginAPI;

namespace AsteriskCallManagerEngine.Settings.Servers
{
    [Serializable]
    public class PhoneSetting
    {
        public String Name { get; set; }
        public String Extension { get; set; }
        public PhoneProtocols Protocol { get; set; }
        public String ServerHash { get; set; }
        public Boolean AutoConnect { get; set; }
        public long Id { get; set; }
        public bool IsProvidedByConfig { get; set; }

        /// <summary>
        /// Id and IsProvidedByConfig are not copied, so they stay 0 and false. phone.Server must
        /// not be null, because its hash is read.
        /// </summary>
        public static explicit operator PhoneSetting(Phone phone)
        {
            return new PhoneSetting()
            {
                AutoConnect = phone.AutoConnect,
                Extension = phone.Extension,
                Protocol = phone.Protocol,
                Name = phone.Name,
                ServerHash = phone.Server.GetHashString()
            };
        }

        public Phone ToPhone(IEnumerable<AMIServer> servers)
        {
            var result = new Phone();
            result.AutoConnect = this.AutoConnect;
            result.Extension = this.Extension;
            result.Protocol = this.Protocol;
            result.Name = this.Name;
            // If several servers share the hash, the first one in the sequence wins.
            result.Server = (from x in servers where x.GetHashString() == this.ServerHash 
                             select x).FirstOrDefault();
            if (result.Server == null)
                return null;
            else
                return result;
        }
    }
}
