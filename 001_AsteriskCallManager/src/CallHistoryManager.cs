/*
 * Keeps the list of past calls, newest first, and saves it to disk. ReadFromDiskAsync loads the
 * stored calls in order of descending begin time, rebuilding each one with the client. AddItem,
 * RemoveItems and ClearAll each change the shared CallHistory collection and then rewrite the
 * whole list through SaveToDiskAsync. Views observe CallHistory directly, so every change here
 * shows up in them.
 */
using AsteriskCallManagerPluginAPI;
using AsteriskCallManagerEngine.Settings.Calls;
using System.Linq;
using System.Collections.ObjectModel;
using System;
using System.Threading.Tasks;

namespace AsteriskCallManager
{
    public class CallHistoryManager : ICallHistoryManager
    {
        public IAMIClient Client { get; set; }
        public IACMBasicSettings ACMBasicSettings { get; set; }
        public ObservableCollection<IAsteriskCall> CallHistory { get; set; } = new ObservableCollectionEx<IAsteriskCall>();

        public CallHistoryManager(IAMIClient client, IACMBasicSettings acmBasicSettings)
        {
            Client = client;
            ACMBasicSettings = acmBasicSettings;
        }

        public async Task ReadFromDiskAsync()
        {
            // Loaded calls are appended to whatever CallHistory already holds; nothing is cleared
            // first.
            var callSettings = (await AppSetting.LoadSettingAsync<CallHistorySettings>()).Calls;
            IOrderedEnumerable<CallSetting> calls = callSettings.OrderByDescending(o => o.BeginTime);
            foreach (var callSetting in calls)
            {
                CallHistory.Add(callSetting.ConvertToCall(Client));
            }
        }

        public async Task SaveToDiskAsync()
        {
            var callSettings = new CallHistorySettings();
            // Only Call and ConferenceCall items are saved; any other IAsteriskCall in the list is
            // skipped when the file is written.
            callSettings.Calls.AddRange(
                CallHistory.Where(o => o is Call || o is ConferenceCall)
                           .Select(o => o is Call call ? CallSetting.Convert(call) : CallSetting.Convert((ConferenceCall)o))
                );

            await callSettings.SaveToDiskAsync();
        }

        public async Task AddItem(IAsteriskCall call)
        {
            // An ignored call is neither listed nor causes a save.
            if (call.CallIgnored == false)
            {
                CallHistory.Insert(0, call);

                // At most one entry is dropped per insert. With CallHistoryMax 50 and a count of
                // 51, the entry with the earliest BeginTime is removed, bringing the count back to
                // 50; on a tie, the first matching entry in list order goes.
                if (CallHistory.Count > ACMBasicSettings.CallHistoryMax)
                {
                    IAsteriskCall oldest =
                        CallHistory.First(c => c.BeginTime == CallHistory.Min(o => o.BeginTime));
                    CallHistory.Remove(oldest);
                }

                await SaveToDiskAsync();
            }
        }

        public async Task RemoveItems(params IAsteriskCall[] calls)
        {
            foreach (IAsteriskCall call in calls)
            {
                CallHistory.Remove(call);
            }

            await SaveToDiskAsync();
        }

        public async Task ClearAll()
        {
            CallHistory.Clear();
            await SaveToDiskAsync();
        }
    }
}
