/*
 * Keeps the phone list, reads it from disk and writes it back as indented JSON. LoadFromDiskAsync
 * swaps each loaded phone's server for the live server with the same friendly name, so phones
 * share those server objects. SaveToDiskAsync renames any existing file to a _Backup.json copy
 * before writing the new one. PreventAdding and PreventAutoUpdate are raised during loading for
 * other code to check.
 */
using Newtonsoft.Json;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace AsteriskCallManager
{
    class PhoneManager : IPhoneManager
    {

        #region IPhoneManager Members

        public ObservableCollection<AsteriskCallManagerPluginAPI.Phone> Phones { get; set; } = new ObservableCollection<AsteriskCallManagerPluginAPI.Phone>();
        public bool PreventAdding { get; set; } = false;
        public bool PreventAutoUpdate { get; set; } = false;

        public string QueueLoginFeatureCode { get; set; }

        public string QueueLogoutFeatureCode { get; set; }

        public async Task LoadFromDiskAsync(ObservableCollection<AsteriskCallManagerPluginAPI.AMIServer> amiServers)
        {
            PreventAdding = true;
            PreventAutoUpdate = true;
            // PreventAdding drops right after the read, but PreventAutoUpdate stays set until the
            // list has been rebuilt and every phone mapped.
            var rolodexPhones = (await AsteriskCallManagerEngine.Settings.Servers.PhoneSettings.LoadFromDisk()).Phones;
            PreventAdding = false;
            Phones.Clear();

            // Map Phones here so that they point to server instances and all that.  Only do this once, because
            // Phones map to Server and this class maintains a bunch of mappings so that when a screen pop comes
            // through it can do this.
            foreach (var ps in rolodexPhones)
            {
                foreach (var s in amiServers)
                {
                    // Matching is by FriendlyName only: the first match wins, and a phone with no
                    // match keeps the server object it was loaded with.
                    if (s.FriendlyName == ps.Server.FriendlyName)
                    {
                        ps.Server = s;
                        break;
                    }
                }
                Phones.Add(ps);
            }
            PreventAutoUpdate = false;
        }

        public async Task SaveToDiskAsync()
        {
            var settings = new AsteriskCallManagerEngine.Settings.Servers.PhoneSettings(Phones.ToArray());
            _ = await settings.SaveToDisk(async (filePath) =>
             {
                  #region if there's a file that exists, back it up.
                  if (File.Exists(filePath))
                 {
                     // For example, phones.json is backed up as phones_Backup.json in the same
                     // folder; an older backup is deleted first because File.Move throws when the
                     // destination already exists.
                     var backupFilePath = Path.Combine(Path.GetDirectoryName(filePath), Path.GetFileNameWithoutExtension(filePath) + "_Backup.json");
                     if (File.Exists(backupFilePath))
                     {
                         File.Delete(backupFilePath);
                     }
                     File.Move(filePath, backupFilePath);
                 }
                  #endregion if there's a file that exists, back it up.
                  using (StreamWriter streamWriter = new(filePath, false))
                 {
                     await streamWriter.WriteAsync(JsonConvert.SerializeObject(settings, Formatting.Indented));
                 }
             }, CancellationToken.None);
            
        }

        #endregion IPhoneManager Implementation
    }
}
