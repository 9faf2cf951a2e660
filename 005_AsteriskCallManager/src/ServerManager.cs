using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using AsteriskCallManagerEngine;
using AsteriskCallManagerEngine.DiskOperators;
using AsteriskCallManagerEngine.DiskOperators.Settings;
using AsteriskCallManagerEngine.FluentSettings;
using AsteriskCallManagerEngine.Settings.Phones;
using AsteriskCallManagerEngine.Settings.Servers;
using AsteriskCallManagerPluginAPI;
using AsteriskCallManagerPluginAPI.Results;
using DiskOperator;
using Newtonsoft.Json;

namespace AsteriskCallManager
{
    /// <summary>
    /// The ServerManager class.
    /// The ServerManager owns the loading and saving of the server configurations as well as storing them for the interface.
    /// </summary>
    class ServerManager : IServerManager
    {
        public ObservableCollection<AMIServer> Servers { get; set; } = new();
        public bool PreventAdding { get; set; }
        public bool PreventAutoUpdate { get; set; }
        public string QueueLoginFeatureCode { get; set; }
        public string QueueLogoutFeatureCode { get; set; }

        /// <summary>
        /// Loads the list of servers and their configuration from disk.
        /// </summary>
        /// <returns>Asynchronous task.</returns>
        public async Task LoadFromDiskAsync()
        {
            // A null result leaves the current list untouched rather than emptying it.
            ServerSettings serverConfiguration = await ServerConfigDiskOperator.ReadAndDeserializeAsync();

            if (serverConfiguration is not null)
            {
                // Cleared only after a successful read, so a failed read never loses the servers
                // already shown.
                Servers.Clear();

                foreach (AMIServerSetting srvCfg in serverConfiguration.Servers)
                {
                    Servers.Add(new(srvCfg));
                }
            }
        }

        /// <summary>
        /// Saves the server configurations to disk.
        /// </summary>
        /// <returns>Asynchronous task.</returns>
        public async Task SaveToDiskAsync()
        {
            // Writes the whole current list, so servers removed from the collection drop out of
            // the saved file.
            await ServerConfigDiskOperator.SerializeAndWriteAsync(Servers);
        }

        /// <summary>
        /// Loads the full configuration for the applications AMI.
        /// </summary>
        /// <param name="phoneManager">
        /// The manager in charge of phones that are manually configured through this plugin.
        /// As they are configured on a per server basis, the servers must be loaded first.
        /// </param>
        /// <returns>Asynchronous task.</returns>
        public async Task LoadFromConfigurationAsync(IPhoneManager phoneManager)
        {
            // Any file or JSON error propagates to the caller; only a null result is treated as
            // "nothing to merge".
            ServerConfig serverConfiguration = await ReadConfigurationFromDiskAsync();

            if (serverConfiguration is null)
            {
                return;
            }

            // Manually configured phones are those held before any server of the file adds its own.
            bool hasManualPhones = phoneManager.PhonesWithIds.Any();

            // Iterates a copy because servers are removed from the collection inside the loop.
            foreach (var server in Servers.ToList())
            {
                // Remove servers that are no longer configured from the interface.
                AmiServerWithPhones srvFromCfg = serverConfiguration.Servers.FirstOrDefault(s => s.Id == server.Id);

                // Servers absent from the config file are dropped, so the file's list of servers
                // wins over what was loaded before.
                if (srvFromCfg is null)
                {
                    Servers.Remove(server);
                    continue;
                }

                // Update servers that are configured.
                server.UpdateSettings(srvFromCfg);
                
                //Only add phones from ini if we don't already have a collection of manually configured phones.
                if(!hasManualPhones)
                {
                    // Add more phones we have configured in the interface to the server object.
                    phoneManager.Add(srvFromCfg.Phones);
                    // Phones from the file are only taken when the phone manager held none before
                    // this load; otherwise all servers count as manually configured and the file's
                    // phones are not added.
                    server.ManualDeviceConfiguration = false;
                }
                else
                {
                    server.ManualDeviceConfiguration = true;
                }
                // Remove phones that are no longer on the Mini console.
                var serverPhones = phoneManager.PhonesWithIds.Where(p => server.Id == p.ServerId);

                // Phones of this server whose Id is not in the file's phone list are removed, even
                // when the phones were configured manually.
                List<Device> phones = serverPhones.Where(ph => !srvFromCfg.Phones.Any(cph => ph.Id == cph.Id)).OfType<Device>().ToList();

                phoneManager.Remove(phones);
            }

            // Add new servers from the Mini console.
            foreach (AmiServerWithPhones srvCfg in serverConfiguration.Servers)
            {
                // SingleOrDefault throws if two loaded servers share an Id, so Ids must be unique
                // in the collection.
                AMIServer server = Servers.SingleOrDefault(s => s.Id == srvCfg.Id);

                if (server is null)
                {
                    // The deserialized entry, with its Phones list, is added as-is because it
                    // derives from AMIServer.
                    Servers.Add(srvCfg);
                }
            }            
        }

        /// <summary>
        /// Reads the configuration from the appliction config file and returns it as a ServerConfig object.
        /// </summary>
        /// <returns>Server configuration.</returns>
        public static async Task<ServerConfig> ReadConfigurationFromDiskAsync()
        {
            ServerConfig serverConfig;

            // Throws if the file is missing; nothing here catches it.
            using (StreamReader reader = new(Constants.ServerConfigFilePath))
            {
                string json = await reader.ReadToEndAsync();
                // Returns null for empty or "null" JSON, which the caller treats as no
                // configuration.
                serverConfig = JsonConvert.DeserializeObject<ServerConfig>(json);
            }

            return serverConfig;
        }
    }
}
