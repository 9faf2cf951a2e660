/*
 * Settings container holding the phone list, which starts empty, with its file name fixed by the
 * FileName override.
 */
using AsteriskCallManagerPluginAPI;
using System.Collections.Generic;

namespace AsteriskCallManagerEngine.Settings.Servers
{
    public class PhoneSettings : AppSetting
    {
        public override string FileName => "ACMUserData6.dat";

        public List<PhoneSetting> Phones { get; set; } = new List<PhoneSetting>();
    }
}
