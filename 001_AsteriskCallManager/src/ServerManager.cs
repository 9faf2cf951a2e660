/*
 * Keeps the list of AMI servers and merges in servers and phones from a JSON configuration file in
 * the app data folder. LoadFromDiskAsync fills Servers from saved settings.
 * LoadFromConfigurationAsync then reads a ServerConfig, copies its flags and feature codes, drops
 * config-provided servers and phones that are no longer listed, and replaces or adds the listed
 * ones by Id. Afterwards both the phone list and the server list are saved again.
 */
using AsteriskCallManagerPluginAPI;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.IO;
using AsteriskCallManagerEngine.Settings.Servers;
using System.Collections.Generic;
using Newtonsoft.Json;
using System;

namespace AsteriskCallManager
{
    internal class ServerManager : IServerManager
    {
        public ObservableCollection<AMIServer> Servers { get; set; } = new ObservableCollection<AMIServer>();

        public bool PreventAdding { get; set; }
        public bool PreventAutoUpdate { get; set; }
        public string QueueLoginFeatureCode { get; set; }
        public string QueueLogoutFeatureCode { get; set; }

        private const string ConfigurationFileName = "ServerConfig.ini";
        private static string ConfigurationFilePath => Path.Combine(AsteriskCallManagerGui.AppDataPath, ConfigurationFileName);

        public async Task LoadFromDiskAsync()
        {
            // Each saved setting is appended to whatever Servers already holds; nothing is cleared
            // first.
            var serverSettings = await AppSetting.LoadSettingAsync<ServerSettings>();

            foreach (var setting in serverSettings.Servers)
            {
                Servers.Add(setting.ToServer());
            }
        }
        public async Task SaveToDiskAsync()
        {
            var serverSettings = new ServerSettings();
            // Only servers not provided by a plugin are persisted, each turned into a
            // ServerSetting through a cast.
            serverSettings.Servers.AddRange(Servers.Where(o => !o.IsProvidedByPlugin).Select(o => (ServerSetting)o));
            await serverSettings.SaveToDiskAsync();
        }

        public async Task LoadFromConfigurationAsync(IPhoneManager phoneManager)
        {
            var serverConfig = await ReadConfigurationFromDiskAsync();
            // A file that cannot be read or parsed changes nothing, so the config servers and
            // phones saved last time are kept.
            if (serverConfig == null)
                return;

            PreventAdding = serverConfig.PreventAdding;
            PreventAutoUpdate = serverConfig.PreventAutoUpdate;
            QueueLoginFeatureCode = serverConfig.QueueLoginFeatureCode;
            QueueLogoutFeatureCode = serverConfig.QueueLogoutFeatureCode;
            var serversFromConfig = serverConfig.Servers;

            // Remove obsolete servers
            var serversToRemove = Servers.Where(o => o.IsProvidedByConfig).ToList();
            // A config server is removed only when no config entry shares its Id; matching ones
            // stay in serversToRemove so the loop below can replace them at their current index.
            foreach (var server in serversToRemove.Where(o => !serversFromConfig.Any(p => o.Id == p.Id)))
            {
                Servers.Remove(server);
            }

            // Remove obsolete phones
            var phonesToRemove = phoneManager.Phones.Where(o => o.IsProvidedByConfig).ToList();
            // A phone survives if its Id appears under any server in the config, not only under
            // the server it belonged to.
            foreach (var phone in phonesToRemove.Where(o => !serversFromConfig.Any(s => s.Phones.Any(p => o.Id == p.Id))))
            {
                phoneManager.Phones.Remove(phone);
            }

            foreach (var server in serversFromConfig)
            {
                server.IsProvidedByPlugin = false;
                server.IsProvidedByConfig = true;
                // Phones are placed before their server, with each phone's Server set to the new
                // config object.
                UpdateProvidedPhones(phoneManager, server);

                var obsoleteServer = serversToRemove.FirstOrDefault(o => o.Id == server.Id);
                if (obsoleteServer != null)
                {
                    // Replacing at the same index keeps the server's position in the list instead
                    // of moving it to the end.
                    Servers[Servers.IndexOf(obsoleteServer)] = server;
                }
                else
                {
                    Servers.Add(server);
                }
            }
            await phoneManager.SaveToDiskAsync();
            await SaveToDiskAsync();
        }

        private static void UpdateProvidedPhones(IPhoneManager phoneManager, AmiServerWithPhones server)
        {
            // This snapshot is taken again for each server, after the obsolete phones are already
            // gone.
            var phonesToUpdate = phoneManager.Phones.Where(o => o.IsProvidedByConfig).ToList();

            foreach (var phone in server.Phones)
            {
                phone.IsProvidedByPlugin = false;
                phone.IsProvidedByConfig = true;
                phone.Server = server;

                var obsoletePhone = phonesToUpdate.FirstOrDefault(o => o.Id == phone.Id);
                if (obsoletePhone != null)
                {
                    // The user's AutoConnect choice carries over from the phone being replaced;
                    // every other value comes from the config.
                    phone.AutoConnect = obsoletePhone.AutoConnect;
                    phoneManager.Phones[phoneManager.Phones.IndexOf(obsoletePhone)] = phone;
                }
                else
                {
                    phoneManager.Phones.Add(phone);
                }
            }
        }

        public static async Task<ServerConfig> ReadConfigurationFromDiskAsync()
        {
            var defaultConfig = new ServerConfig();

            try
            {
                // A missing file gives an empty config, so the caller then removes every
                // config-provided server and phone.
                if (!File.Exists(ConfigurationFilePath))
                {
                    return defaultConfig;
                }

                // Open the text file using a stream reader.
                string text;
                using (var sr = new StreamReader(ConfigurationFilePath))
                {
                    // Read the stream to a string.
                    text = await sr.ReadToEndAsync();
                }

                // If the JSON deserializes to null, for example the text "null", the empty default
                // config is used instead.
                return JsonConvert.DeserializeObject<ServerConfig>(text) ?? defaultConfig;
            }
            catch (Exception)
            {
                // Any read or parse failure gives null, which LoadFromConfigurationAsync leaves
                // unapplied.
                return null;
            }
        }
    }

    /// <summary>
    /// Shape of the JSON configuration file; Servers starts empty, so a file without that key still
    /// gives an empty list.
    /// </summary>
    class ServerConfig
    {
        public bool PreventAdding { get; set; }
        public bool PreventAutoUpdate { get; set; }
        public string QueueLoginFeatureCode { get; set; }
        public string QueueLogoutFeatureCode { get; set; }
        public List<AmiServerWithPhones> Servers { get; set; } = new List<AmiServerWithPhones>();
    }

}
