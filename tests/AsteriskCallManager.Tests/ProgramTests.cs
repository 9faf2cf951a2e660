/*
 * Exercises CallHistoryManager, and the ServerManager and PhoneManager pair, against the shared
 * settings folder, reloading each through a new instance to check what reached disk. The server
 * test also writes a ServerConfig.ini holding JSON into the application data folder. It expects
 * LoadFromConfigurationAsync to merge that file's server and phone into the saved lists.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using AsteriskCallManagerEngine;
using AsteriskCallManagerEngine.Settings.Servers;
using AsteriskCallManagerPluginAPI;
using Xunit;

namespace AsteriskCallManager.Tests
{
    public class ProgramTests
    {
        [Fact]
        public async Task CallHistoryKeepsEndedCallsCappedAndSaved()
        {
            var client = new Asterisk18Client();
            var settings = new ACMBasicSettings { CallHistoryMax = 2 };
            var history = new CallHistoryManager(client, settings);
            // Builds a call begun the given number of minutes ago, so call 1, at three minutes, is
            // the oldest.
            Call Ended(string id, int minutesAgo) => new Call(client) { UniqueId = id, BeginTime = DateTime.Now.AddMinutes(-minutesAgo) };

            await history.AddItem(Ended("1", 3));
            await history.AddItem(Ended("2", 2));
            await history.AddItem(new Call(client) { UniqueId = "ignored", CallIgnored = true });
            await history.AddItem(Ended("3", 1));

            // With CallHistoryMax 2, calls 1, 2 and 3 leave 3 and 2, newest first; the ignored
            // call is never kept.
            Assert.Equal(new[] { "3", "2" }, history.CallHistory.Select(c => c.UniqueId));
            // A new manager reads only from disk, so AddItem must already have saved the list.
            var reloaded = new CallHistoryManager(client, settings);
            await reloaded.ReadFromDiskAsync();
            Assert.Equal(new[] { "3", "2" }, reloaded.CallHistory.Select(c => c.UniqueId));

            // Index 1 is call 2; ClearAll must then empty the saved history too.
            await history.RemoveItems(history.CallHistory[1]);
            Assert.Equal("3", history.CallHistory.Single().UniqueId);
            await history.ClearAll();
            reloaded = new CallHistoryManager(client, settings);
            await reloaded.ReadFromDiskAsync();
            Assert.Empty(reloaded.CallHistory);
        }

        [Fact]
        public async Task ServersAndPhonesAreSavedAndServerConfigIsMergedIn()
        {
            var servers = new ServerManager();
            var phones = new PhoneManager();
            var own = new AMIServer("Own", "127.0.0.1", 5038, "admin", "secret", DefaultFeatureCodes.Codes) { Id = 1 };
            servers.Servers.Add(own);
            phones.Phones.Add(new Phone { Name = "Desk", Extension = "101", Server = own, Id = 1, AutoConnect = true });
            // The config holds a server with Id 2 and one phone, plus PreventAdding and a queue
            // login feature code.
            await File.WriteAllTextAsync(Path.Combine(AsteriskCallManagerGui.AppDataPath, "ServerConfig.ini"),
                @"{ ""PreventAdding"": true, ""QueueLoginFeatureCode"": ""*46"", ""Servers"": [ { ""Id"": 2, ""FriendlyName"": ""Office"", ""Host"": ""127.0.0.1"", ""Port"": 5039, ""Username"": ""cfg"", ""Password"": ""pw"",
                    ""Phones"": [ { ""Id"": 5, ""Name"": ""Front desk"", ""Extension"": ""102"" } ] } ] }");

            await servers.LoadFromConfigurationAsync(phones);

            Assert.True(servers.PreventAdding);
            Assert.Equal("*46", servers.QueueLoginFeatureCode);
            var loadedServers = new ServerManager();
            await loadedServers.LoadFromDiskAsync();
            var loadedPhones = new PhoneManager();
            // Phones load against the loaded servers so each can be joined to its server, as the
            // port check on the config phone shows.
            await loadedPhones.LoadFromDiskAsync(loadedServers.Servers);
            Assert.Equal(new[] { "Own", "Office" }, loadedServers.Servers.Select(s => s.FriendlyName));
            var frontDesk = loadedPhones.Phones.Single(p => p.Extension == "102");
            Assert.True(frontDesk.IsProvidedByConfig);
            Assert.Equal(5039, frontDesk.Server.Port);
            // The phone added by hand keeps its AutoConnect after the merge.
            Assert.True(loadedPhones.Phones.Single(p => p.Extension == "101").AutoConnect);
        }
    }
}
