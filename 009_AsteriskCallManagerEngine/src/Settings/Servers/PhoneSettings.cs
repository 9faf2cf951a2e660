/*
 * Stored phone list kept in Phones.cfg. Unlike the server and call lists, Phones has no
 * initializer and is null until it is set.
 */
using System.Collections.Generic;
using AsteriskCallManagerPluginAPI;

namespace AsteriskCallManagerEngine.Settings.Servers
{
    public class PhoneSettings : AppSetting
    {
        public List<PhoneSetting> Phones { get; set; }

        public override string FileName
        {
            get
            {
                return "Phones.cfg";
            }
        }
    }
}
