/*
 * Imports contacts one run at a time and returns them with the time the run took.
 * QueryContactsAsync supplies the contacts, and SyncContactsAsync wraps it, turning any exception
 * into an error result.
 */
using Microsoft.Office.Interop.Outlook;
using AsteriskCallManagerPluginAPI;
using FileLoggerHelper;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using Exception = System.Exception;

namespace OutlookIntegrationPlugin
{
    public partial class OutlookConnecter
    {
        public bool IsRunning { get; private set; } = false;

        public async Task<Result<Tuple<List<CachedContact>, TimeSpan>>> SyncContactsAsync()
        {
            var stopwatch = Stopwatch.StartNew();
            // The guard is per instance. The plugin and the settings view model each create their
            // own OutlookConnecter, so their runs do not block each other.
            if (IsRunning)
            {
                return Result.Error("Sync we already running");
            }
            IsRunning = true;

            // A query that throws ends the run and comes back as an error result.
            List<CachedContact> contactsOutlook;
            try
            {
                contactsOutlook = await QueryContactsAsync();
            }
            catch (Exception ex)
            {
                IsRunning = false;
                return Result.Error(ex.Message);
            }
            // Elapsed is read only on success; both error paths return before it.
            stopwatch.Stop();

            IsRunning = false;
            return Result.Ok(new Tuple<List<CachedContact>, TimeSpan>(contactsOutlook, stopwatch.Elapsed));
        }


    }
}
