/*
 * Keeps the in-memory list of past calls, newest first, and writes it to disk after each change.
 * ReadFromDiskAsync fills the list from saved settings. AddItem, RemoveItems and ClearAll change
 * the collection and then await SaveToDiskAsync, so the file follows every edit. Client and
 * ACMBasicSettings must be set before reading, because loading uses both.
 */
#nullable enable
using AsteriskCallManager.DataAccess;
using AsteriskCallManager.Utilities;
using AsteriskCallManagerPluginAPI;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using AsteriskCallManagerEngine.Settings.Calls;
using AsteriskCallManagerEngine.Settings;

namespace AsteriskCallManager
{
    public class CallHistoryManager : ICallHistoryManager
    {
        #region dependencies

        public IAMIClient Client { get; set; }

        public IACMBasicSettings ACMBasicSettings { get; set; }

        #endregion dependencies



        #region public properties

        public ObservableCollection<IAsteriskCall> CallHistory { get; set; } = new ObservableCollection<IAsteriskCall>();

        #endregion public properties



        #region public methods

        /// <summary>
        /// Appends to whatever CallHistory already holds; the list is not cleared first.
        /// </summary>
        public async Task ReadFromDiskAsync()
        {
            CallHistorySettings? defaultValue;

            defaultValue = new CallHistorySettings();

            CallHistorySettings? fromCallHistorySettings = await CallHistoryManagement.ReadCallHistorySettingsFromFileAsync(defaultValue);

            // Load each call in the list read from disk into the CallHistory
            CallManagement.CalculateDateTimesForLoadedListOfCalls(ACMBasicSettings, fromCallHistorySettings);
            // Runs after the date-times are calculated on the loaded settings, so each conversion
            // sees the updated values.
            foreach (CallSetting callSetting in fromCallHistorySettings.Calls)
            {
                CallHistory.Add(callSetting.ConvertToCall(Client));
            }
        }

        public async Task SaveToDiskAsync()
        {
            await CallHistoryManagement.SaveCallHistoryToFileAsync(CallHistory);
        }


        public async Task AddItem(IAsteriskCall? call)
        {
            if (call == null)
            {
                return;
            }

            // Index 0 keeps the newest call at the top.
            CallHistory.Insert(0, call);

            // Delete an item if there are more than 100
            if (CallHistory.Count > 100)
            {
                // For example, with 100 items, adding one makes 101, so the entry at index 100,
                // the oldest, is dropped. Only one item is removed per call.
                CallHistory.RemoveAt(CallHistory.Count - 1);
            }

            // Update the list in call history
            await SaveToDiskAsync();
        }

        public async Task RemoveItems(params IAsteriskCall?[] calls)
        {
            if (calls == null)
            {
                return;
            }

            foreach (var call in calls)
            {
                // Calls not in the list, null entries included, are skipped because Remove just
                // returns false. The file is saved even if nothing changed.
                CallHistory.Remove(call);
            }

            await SaveToDiskAsync();
        }

        public async Task ClearAll()
        {
            CallHistory.Clear();

            await SaveToDiskAsync();
        }
        #endregion public methods
    }
}
