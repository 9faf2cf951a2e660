/*
 * Connects Outlook contacts to the call manager host by keeping a cached contact list in the
 * plugin settings. StartPlugin refreshes that list only when the last import is older than the
 * configured interval. SyncContactsAsync fills it through OutlookConnecter and saves it.
 * SearchContactsAsync and LookupCallerId answer from the cache on a worker thread and do not query
 * Outlook themselves.
 */
using AsteriskCallManagerPluginAPI;
using AsteriskCallManagerPluginAPI.Events;
using AsteriskCallManagerPluginAPI.SearchResults;
using FileLoggerHelper;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Controls;

namespace OutlookIntegrationPlugin
{
    public class OutlookIntegrationPlugin : CallManagerPlugin
    {
        private readonly OutlookConnecter outlookConnecter = new OutlookConnecter();

        /// <summary>
        /// One static source with a fixed Guid, so every instance and every call to
        /// PluginSearchSources report the same identity.
        /// </summary>
        private static readonly PluginSearchSource OUTLOOK_SEARCH_SOURCE =
            new(Guid.Parse("8f2c591b-ce01-464e-9a74-1e2deeb3cbfa"), "Outlook");

        public OutlookIntegrationPlugin(IAMIClient amiClient, IAsteriskCallManagerGUI asteriskCallManagerGui) : base(amiClient,
            asteriskCallManagerGui)
        {
            // Stores this instance in the static HelperClass.Plugin; a later instance replaces it.
            HelperClass.Plugin = this;
        }

        #region CallManagerPlugin
        public override string FriendlyName => "Outlook";
        public override string Name => "OutlookIntegrationPlugin";
        public override string Description => "Outlook Integration";
        public override string Version => "1.0.0.0";
        public override string Author => "Alex Sample";
        protected override Type SettingsUserControlType => typeof(SettingsUc);
        public override List<PluginSearchSource> PluginSearchSources => new List<PluginSearchSource> { OUTLOOK_SEARCH_SOURCE };

        protected async override void StartPlugin()
        {
            FileLoggerSimple.ReopenLog();
            var sw = Stopwatch.StartNew();
            // Settings are read on the thread pool rather than on the calling thread.
            OutlookPluginSettings settings = await Task.Run(() => GetPluginSetting<OutlookPluginSettings>());
            
            // Example: with SyncEvery 24 and a last import 30 hours ago, 30 > 24 triggers a sync.
            // A LastImportTime never set holds the default DateTime, so the difference is huge and
            // the first start syncs.
            var hoursSinceLastSync = (DateTime.Now - settings.LastImportTime).TotalHours;

            if (hoursSinceLastSync > settings.SyncEvery)
            {
                await SyncContactsAsync();
            }

            sw.Stop();
            HelperClass.Log($"Started Plugin for: {sw.Elapsed.ToLongString()}");

            // ReopenLog at the start and CloseLog here bracket the logging done while starting.
            FileLoggerSimple.CloseLog();
        }

        protected override void StopPlugin()
        {
            
        }
        #endregion CallManagerPlugin

        #region Search
        public override async Task<IEnumerable<ISearchResult>> SearchContactsAsync(string searchString, PluginSearchSource requestedSearchSource, CancellationToken cancellationToken = default)
        {
            // Matching is a case-insensitive substring test, so searching "smi" finds a last name
            // "Smith". Each hit is converted together with the contact's numbers.
            return await Task.Run(() =>
            {
                var settings = GetPluginSetting<OutlookPluginSettings>();
                // Each listed field must be non-null, or this throws; no contacts yet finds none.
                return (settings.Contacts ?? new List<CachedContact>()).Where(element =>
                    element.Lastname.Contains(searchString, StringComparison.InvariantCultureIgnoreCase) ||
                    element.Firstname.Contains(searchString, StringComparison.InvariantCultureIgnoreCase) ||
                    element.Company.Contains(searchString, StringComparison.InvariantCultureIgnoreCase) ||
                    element.Email.Contains(searchString, StringComparison.InvariantCultureIgnoreCase))
                    .Select(element => (PersonSearchResult)element)
                    .ToList();
            });
        }
        #endregion Search

        #region Sync

        /// <summary>
        /// An error result, from an overlapping or failed sync, is shown as the status and leaves
        /// the cache as it was.
        /// </summary>
        public async Task SyncContactsAsync()
        {
            var res = await outlookConnecter.SyncContactsAsync();
            if (res.IsError)
            {
                RequestStatusDescriptionChange(res.ErrorContent);
                return;
            }
            // Example status: "Last Sync: 00 00:00:05: New Contacts: 120" for a five-second import
            // of 120 contacts.
            RequestStatusDescriptionChange($"Last Sync: {res.Payload.Item2.ToLongString()}: New Contacts: {res.Payload.Item1.Count()}");
            var setting = GetPluginSetting<OutlookPluginSettings>();
            // The new list replaces the whole cache, so contacts missing from this import drop
            // out. Both fields are set before SaveCacheAsync persists them.
            setting.Contacts = res.Payload.Item1;
            setting.LastImportTime = DateTime.Now;
            await SaveCacheAsync();
        }

        #region SaveCache
        /// <summary>
        /// Saving the cache means saving the plugin settings, where the contacts live.
        /// </summary>
        public async Task SaveCacheAsync()
        {
            await SaveSettingsAsync();
        }

        #endregion SaveCache
        #endregion Sync

        /// <summary>
        /// Finds the cached contacts with a number equal to the caller's, read as Utils reads
        /// numbers (so a leading 1 before ten digits does not matter).
        /// </summary>
        public override Task<ObservableCollection<CallerIdLookupResult>> LookupCallerId(string callerIdnum, PluginSearchSource requestedSearchSource)
        {
            return Task.Run(() =>
            {
                // The caller ID is formatted as given. Each stored number is first reduced to
                // digits and then formatted, so both sides are compared in the same form.
                var callerId = Utils.FormatFancyPhoneNumber(callerIdnum);
                var settings = GetPluginSetting<OutlookPluginSettings>();
                return (settings.Contacts ?? new List<CachedContact>())
                    .Where(contact => contact.Numbers.Any(n => Utils.FormatFancyPhoneNumber(Utils.GetDigitsOnly(n.Number)) == callerId))
                    .Select(contact => new CallerIdLookupResult
                    {
                        Name = (contact.Firstname + " " + contact.Lastname).Trim(),
                        PictureUri = contact.PictureUri,
                        Company = contact.Company,
                        Title = contact.Title,
                        Street1 = contact.Street,
                        City = contact.City,
                        State = contact.State,
                        Zip = contact.Zip,
                        Email = contact.Email
                    }).ToObservableCollection();
            });
        }

    }
}
