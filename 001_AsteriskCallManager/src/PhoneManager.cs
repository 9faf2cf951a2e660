/*
 * Loads the saved phone list from disk into an observable collection, linking each entry to the
 * given AMI servers. It writes the list back to disk, leaving out phones supplied by plugins.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using AsteriskCallManagerEngine.Settings.Servers;
using AsteriskCallManagerPluginAPI;


namespace AsteriskCallManager
{
    /// <summary>Handle all changes to or usage of Phones.</summary>
    class PhoneManager : IPhoneManager
    {
        public ObservableCollection<Phone> Phones { get; set; } = new ObservableCollection<Phone>();
        public bool PreventAdding { get; set; }
        public bool PreventAutoUpdate { get; set; }
        public string QueueLoginFeatureCode { get; set; }
        public string QueueLogoutFeatureCode { get; set; }

        public async Task LoadFromDiskAsync(ObservableCollection<AMIServer> amiServers)
        {
            var phoneSettings = await AsteriskCallManagerEngine.Settings.Servers.PhoneSettings.LoadSettingAsync<PhoneSettings>();

            // Each stored entry is converted and appended to Phones, and existing items are kept,
            // so loading into a non-empty collection adds to it rather than replacing it.
            foreach (var peer in phoneSettings.Phones)
            {
                this.Phones.Add(peer.ToPhone(amiServers));
            }
        }

        public async Task SaveToDiskAsync()
        {
            var settings = new PhoneSettings();
            // Plugin-provided phones are filtered out before the cast to PhoneSetting, so only the
            // remaining phones are persisted.
            settings.Phones.AddRange(this.Phones.Where(o => !o.IsProvidedByPlugin).Select(o => (PhoneSetting) o));
            await settings.SaveToDiskAsync();
        }
    }
}
