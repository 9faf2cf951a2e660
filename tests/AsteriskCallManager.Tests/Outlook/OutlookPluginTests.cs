/*
 * Tests OutlookIntegrationPlugin with its contacts read from a JSON file named by the
 * ACM_OUTLOOK_CONTACTS_FILE environment variable, which the constructor rewrites with two contacts
 * before every test. SyncContactsAsync copies the contacts into OutlookPluginSettings on disk.
 * Search and caller ID lookup read that saved cache, so each test syncs first. StartAsync runs the
 * plug-in's async void start under its own SynchronizationContext to learn when the start has
 * finished.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AsteriskCallManagerPluginAPI;
using AsteriskCallManagerPluginAPI.SearchResults;
using OutlookIntegrationPlugin;
using Xunit;
using Plugin = OutlookIntegrationPlugin.OutlookIntegrationPlugin;

namespace AsteriskCallManager.Tests.Outlook
{
    public class OutlookPluginTests
    {
        public OutlookPluginTests()
        {
            // ConfigHome is the folder TestEnvironment points XDG_CONFIG_HOME at; CreateDirectory
            // returns it whether or not it already exists.
            var file = Path.Combine(Directory.CreateDirectory(TestEnvironment.ConfigHome).FullName, "outlook-contacts.json");
            File.WriteAllText(file, """
                [ { "FirstName": "Ada", "LastName": "Lovelace", "CompanyName": "Analytical Engines", "Email1Address": "ada@engines.example",
                    "BusinessTelephoneNumber": "+1 (555) 123-4567", "MobileTelephoneNumber": "555-987-6543" },
                  { "FirstName": "Grace", "LastName": "Hopper", "CompanyName": "Navy", "Email1Address": "grace@navy.example" } ]
                """);
            // The variable is process-wide, so a test that changes it puts it back, and this
            // constructor resets it for every test.
            Environment.SetEnvironmentVariable("ACM_OUTLOOK_CONTACTS_FILE", file);
        }

        [Fact]
        public async Task SyncCopiesOutlookContactsIntoTheSavedCache()
        {
            await NewPlugin().SyncContactsAsync();

            var saved = await AppSetting.LoadSettingAsync<OutlookPluginSettings>();
            var ada = saved.Contacts.Single(c => c.Lastname == "Lovelace");
            Assert.Equal(2, saved.Contacts.Count);
            Assert.Equal(("Analytical Engines", "ada@engines.example"), (ada.Company, ada.Email));
            // Each phone keeps its typed format and gets a title from the field it came from,
            // business before mobile; the second contact has no phones.
            Assert.Equal(new[] { "Business +1 (555) 123-4567", "Mobile 555-987-6543" }, ada.Numbers.Select(n => $"{n.Title} {n.Number}"));
            // LastImportTime is set to local time at sync, the value the start-up check compares
            // with SyncEvery hours.
            Assert.True(DateTime.Now - saved.LastImportTime < TimeSpan.FromMinutes(1));
        }

        [Fact]
        public async Task SearchFindsCachedContactsByNameCompanyAndEmail()
        {
            var plugin = NewPlugin();
            await plugin.SyncContactsAsync();
            var source = plugin.PluginSearchSources.Single();

            // Each of these must match on last name, first name, company in another case, or part
            // of the email, and must give exactly one result, so the other contact never matches.
            foreach (var text in new[] { "lovelace", "Ada", "ANALYTICAL", "engines.example" })
                Assert.Equal("Ada Lovelace", Assert.IsType<PersonSearchResult>(Assert.Single(await plugin.SearchContactsAsync(text, source))).Header);
            Assert.Empty(await plugin.SearchContactsAsync("nobody", source));
            var ada = (PersonSearchResult)(await plugin.SearchContactsAsync("Ada", source)).Single();
            Assert.Equal(new[] { "+1 (555) 123-4567", "555-987-6543" }, ada.PhoneNumbers.Select(n => n.Number));
        }

        [Fact]
        public async Task CallerIdIsLookedUpInTheCachedContactsNumbers()
        {
            var plugin = NewPlugin();
            await plugin.SyncContactsAsync();
            var source = plugin.PluginSearchSources.Single();

            // The caller ID digits must match numbers stored with punctuation, and one stored with
            // a +1 prefix.
            var found = Assert.Single(await plugin.LookupCallerId("5551234567", source));
            Assert.Equal(("Ada Lovelace", "Analytical Engines", "ada@engines.example"), (found.Name, found.Company, found.Email));
            Assert.Single(await plugin.LookupCallerId("5559876543", source));
            Assert.Empty(await plugin.LookupCallerId("5550000000", source));
        }

        [Fact]
        public async Task StartSyncsOnlyWhenMoreThanSyncEveryHoursHavePassed()
        {
            // With the last import one hour ago and SyncEvery 2, start must not sync, so the newly
            // saved, empty contact list stays. Three hours ago passes the limit, and start imports
            // both contacts.
            await new OutlookPluginSettings { SyncEvery = 2, LastImportTime = DateTime.Now.AddHours(-1) }.SaveToDiskAsync();
            Assert.Empty((await StartAsync()).GetPluginSetting<OutlookPluginSettings>().Contacts);

            await new OutlookPluginSettings { SyncEvery = 2, LastImportTime = DateTime.Now.AddHours(-3) }.SaveToDiskAsync();
            Assert.Equal(2, (await StartAsync()).GetPluginSetting<OutlookPluginSettings>().Contacts.Count);
        }

        [Fact]
        public async Task AFailedQueryDoesNotBlockLaterSyncs()
        {
            // The same connecter is used for both calls. A missing file yields a result with
            // IsError set, not an exception, and the next sync on that instance must still
            // succeed.
            var connecter = new OutlookConnecter();
            var file = Environment.GetEnvironmentVariable("ACM_OUTLOOK_CONTACTS_FILE");
            Environment.SetEnvironmentVariable("ACM_OUTLOOK_CONTACTS_FILE", file + ".missing");
            Assert.True((await connecter.SyncContactsAsync()).IsError);

            Environment.SetEnvironmentVariable("ACM_OUTLOOK_CONTACTS_FILE", file);
            Assert.Equal(2, (await connecter.SyncContactsAsync()).Payload.Item1.Count);
        }

        [Fact]
        public async Task ASyncRequestedWhileOneRunsLeavesItsCache()
        {
            var plugin = NewPlugin();
            // Two overlapping syncs on one plug-in must leave exactly the two contacts: not none,
            // and not duplicates.
            await Task.WhenAll(plugin.SyncContactsAsync(), plugin.SyncContactsAsync());

            Assert.Equal(2, plugin.GetPluginSetting<OutlookPluginSettings>().Contacts.Count);
        }

        [Fact]
        public async Task SearchBeforeAnySyncFindsNothing()
        {
            // Removing the saved settings leaves no cache, so the search must return nothing
            // rather than fail.
            File.Delete(new OutlookPluginSettings().FullPath);
            var plugin = NewPlugin();

            Assert.Empty(await plugin.SearchContactsAsync("Ada", plugin.PluginSearchSources.Single()));
        }

        /// <summary>
        /// As the program's PluginManager creates it. The plug-in only hands the AMI client and the
        /// program (IApp, whose members name WPF types this project cannot compile) to the base class.
        /// </summary>
        private static Plugin NewPlugin()
            => (Plugin)Activator.CreateInstance(typeof(Plugin), null, new AsteriskCallManagerGui(null));

        /// <summary>
        /// Starts a new plug-in and waits for its async void StartPlugin to finish.
        /// </summary>
        private static async Task<Plugin> StartAsync()
        {
            var plugin = NewPlugin();
            // An async void method reports to the current SynchronizationContext when it starts
            // and when it completes. So StartedContext is installed only around Start, and the
            // previous context is restored before awaiting.
            var started = new StartedContext();
            var previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(started);
            plugin.Start();
            SynchronizationContext.SetSynchronizationContext(previous);
            await started.Done.Task;
            return plugin;
        }

        private sealed class StartedContext : SynchronizationContext
        {
            /// <summary>
            /// Completed on OperationCompleted. Post is not overridden, so continuations inside the
            /// plug-in's start run on the thread pool. TrySetResult tolerates a second completion.
            /// </summary>
            public readonly TaskCompletionSource Done = new TaskCompletionSource();
            public override void OperationCompleted() => Done.TrySetResult();
        }
    }
}
