/*
 * Covers the program's ApplicationUpdater against a local UpdateFeedServer that serves one folder
 * of Setup files per channel. It also covers the program's PluginManager loading DirectoryPlugin
 * from a copy of this test assembly. DirectoryPlugin offers two search sources with fixed people,
 * and its Clients caller ID lookup always throws. The tests check that the enabled state is stored
 * in PluginSettings, that results from both sources are merged and ranked, that a typed number is
 * offered, and that a failing source is skipped.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using AsteriskCallManager.Updater;
using AsteriskCallManagerEngine;
using AsteriskCallManagerPluginAPI;
using AsteriskCallManagerPluginAPI.SearchResults;
using UpdateServer;
using Xunit;
using ProgramPluginManager = AsteriskCallManager.PluginManager.PluginManager;

namespace AsteriskCallManager.Tests
{
    /// <summary>
    /// The program's updater and plug-in manager, with the Outlook plug-in in a Plugins folder as
    /// the program finds it.
    /// </summary>
    public class ProgramPluginTests
    {
        [Fact]
        public async Task TheUpdaterFindsOnlyANewerVersionOnItsChannel()
        {
            // The stable folder holds the current version and beta a newer one, so checking with
            // true finds nothing until the newer setup also appears in stable. The files are
            // empty; only their names carry the version.
            var folder = Directory.CreateTempSubdirectory().FullName;
            var feed = new UpdateFeedServer(folder);
            feed.Start();
            var updater = new ApplicationUpdater(new ACMBasicSettings { UpdateFeedUrl = feed.Address }, new SolvodorCertificateInspector());
            // One minor version up: for 2.3 this gives 2.4.0.
            var newer = new Version(updater.CurrentVersion.Major, updater.CurrentVersion.Minor + 1, 0);
            File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(folder, "stable")).FullName, $"Setup-{updater.CurrentVersion}.exe"), "");
            File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(folder, "beta")).FullName, $"Setup-{newer}.exe"), "");

            Assert.False(await updater.CheckForUpdateAsync(true));
            File.WriteAllText(Path.Combine(folder, "stable", $"Setup-{newer}.exe"), "");
            Assert.True(await updater.CheckForUpdateAsync(true));
            feed.Stop();
        }

        /// <summary>
        /// The program's plug-in manager started over a Plugins folder holding this test assembly,
        /// whose DirectoryPlugin it loads (the real plug-ins' settings controls need WPF).
        /// </summary>
        private static async Task<ProgramPluginManager> StartPluginsAsync()
        {
            var folder = Directory.CreateTempSubdirectory().FullName;
            var plugins = Directory.CreateDirectory(Path.Combine(folder, "Plugins", "Directory")).FullName;
            // Each call copies this test assembly into its own temporary Plugins/Directory folder.
            File.Copy(typeof(DirectoryPlugin).Assembly.Location, Path.Combine(plugins, "AsteriskCallManager.Tests.dll"));
            var programFolder = Directory.GetCurrentDirectory();
            // The manager starts with the temporary folder as the current directory, where it is
            // to find Plugins. The finally block restores the previous directory even when the
            // assertion throws.
            Directory.SetCurrentDirectory(folder);
            try
            {
                var client = new Asterisk18Client();
                var pluginManager = new ProgramPluginManager(client);
                Assert.False((await pluginManager.Start(client, new AsteriskCallManagerGui(null), null)).HasError);
                return pluginManager;
            }
            finally
            {
                Directory.SetCurrentDirectory(programFolder);
            }
        }

        [Fact]
        public async Task APluginsEnabledStateIsRememberedAcrossAReload()
        {
            var pluginManager = await StartPluginsAsync();
            var plugin = pluginManager.GetPlugin(nameof(DirectoryPlugin));
            // Starts disabled while the shared settings hold no enabled entry for it.
            Assert.False(plugin.IsEnabled);

            pluginManager.EnablePlugin(plugin);
            var number = new OutboundCallerIdNumber { Name = "Sales", Number = "2125551234" };
            // The manager's OutboundCallerIdNumbers must reflect a number added to the enabled
            // plug-in's collection.
            plugin.OutboundCallerIdNumbers.Add(number);
            Assert.Single(pluginManager.OutboundCallerIdNumbers, number);
            // The enabled state reaches disk without being awaited here, so this polls up to 50
            // times at 100 ms, about five seconds, for the saved entry.
            for (var i = 0; i < 50 && !(await AppSetting.LoadSettingAsync<PluginSettings>()).StoredPluginSettings.Any(p => p.Name == nameof(DirectoryPlugin) && p.IsEnabled); i++)
                await Task.Delay(100);

            // A second manager reading the same settings must start the plug-in both enabled and
            // running.
            var reloaded = (await StartPluginsAsync()).GetPlugin(nameof(DirectoryPlugin));
            Assert.True(reloaded.IsEnabled);
            Assert.True(reloaded.IsRunning);
            // Disabling it again lets later StartPluginsAsync calls, which share the settings
            // file, find it disabled.
            pluginManager.DisablePlugin(reloaded);
        }

        [Fact]
        public async Task SearchMergesTheSourcesRanksCloserContactsHigherAndOffersATypedNumber()
        {
            var pluginManager = await StartPluginsAsync();
            var plugin = pluginManager.GetPlugin(nameof(DirectoryPlugin));
            // Enabled and started on the plug-in itself, not through the manager.
            plugin.IsEnabled = true;
            plugin.Start();

            // A typed number comes first as a NumberSearchResult, with its leading 1 and dashes
            // turned into (212) 555-1234.
            var number = Assert.IsType<NumberSearchResult>((await ToListAsync(pluginManager.SearchContacts("1-212-555-1234"))).First());
            Assert.Equal("(212) 555-1234", number.Number);
            // DirectoryPlugin ignores the search text, so this order comes from the manager's
            // scores. The exact name comes first, then a name that shares its start with the first
            // word, then one with little in common.
            var found = (await ToListAsync(pluginManager.SearchContacts("ada lovelace"))).OfType<PersonSearchResult>().OrderByDescending(p => p.Score).ToList();
            Assert.Equal(new[] { "Ada Lovelace", "Adam Smith", "Grace Hopper" }, found.Select(p => p.Header));
            Assert.Equal(new[] { "Staff", "Clients", "Clients" }, found.Select(p => p.ContactSearchSource.Name));
        }

        [Fact]
        public async Task ACallerIdLookupSkipsASourceThatFails()
        {
            var pluginManager = await StartPluginsAsync();
            var plugin = pluginManager.GetPlugin(nameof(DirectoryPlugin));
            plugin.IsEnabled = true;
            plugin.Start();

            var found = new List<CallerIdLookupResult>();
            // The Clients lookup throws as soon as it is called, before any task exists; the
            // manager must still yield the Staff result alone.
            await foreach (var result in pluginManager.SearchCallerId(new Call(new Asterisk18Client()) { CallerIdNum = "2125551234" }))
                found.Add(result);
            Assert.Equal("Staff", Assert.Single(found).ContactSearchSource.Name);
        }

        internal class DirectoryPlugin : CallManagerPlugin
        {
            /// <summary>
            /// New sources each test run, held statically so PluginSearchSources hands out the same
            /// two instances on every call, which the == checks below rely on.
            /// </summary>
            private static readonly PluginSearchSource Staff = new PluginSearchSource(Guid.NewGuid(), "Staff");
            private static readonly PluginSearchSource Clients = new PluginSearchSource(Guid.NewGuid(), "Clients");

            public DirectoryPlugin(IAMIClient amiClient, IAsteriskCallManagerGUI gui) : base(amiClient, gui)
            {
            }

            public override string Name => nameof(DirectoryPlugin);
            public override string FriendlyName => "Directory";
            public override string Description => "Test contacts";
            public override string Version => "1";
            public override string Author => "Tests";
            public override List<PluginSearchSource> PluginSearchSources => new List<PluginSearchSource> { Staff, Clients };

            protected override void StartPlugin()
            {
            }

            protected override void StopPlugin()
            {
            }

            public override Task<IEnumerable<ISearchResult>> SearchContactsAsync(string searchString, PluginSearchSource source, System.Threading.CancellationToken cancellationToken = default)
            {
                // Staff holds one person and any other source holds the two clients; the search
                // string is not used.
                var people = source == Staff ? new[] { ("Ada", "Lovelace") } : new[] { ("Adam", "Smith"), ("Grace", "Hopper") };
                return Task.FromResult<IEnumerable<ISearchResult>>(people.Select(p => new PersonSearchResult { Firstname = p.Item1, Lastname = p.Item2 }).ToList());
            }

            /// <summary>
            /// Staff knows the caller; the clients' directory cannot be reached.
            /// </summary>
            public override Task<ObservableCollection<CallerIdLookupResult>> LookupCallerId(string callerIdnum, PluginSearchSource requestedSearchSource)
                => requestedSearchSource == Staff
                    ? Task.FromResult(new ObservableCollection<CallerIdLookupResult> { new CallerIdLookupResult { Name = "Ada Lovelace" } })
                    : throw new System.Net.Http.HttpRequestException("Clients directory unreachable");
        }

        /// <summary>
        /// Drains the async stream into a list, so the results can be ordered and asserted.
        /// </summary>
        private static async Task<List<ISearchResult>> ToListAsync(IAsyncEnumerable<ISearchResult> results)
        {
            var list = new List<ISearchResult>();
            await foreach (var result in results)
                list.Add(result);
            return list;
        }
    }
}
