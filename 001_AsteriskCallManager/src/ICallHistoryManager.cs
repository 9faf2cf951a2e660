/*
 * Contract for past calls: an observable list plus async reading from disk, saving, adding,
 * removing several calls at once, and clearing.
 */
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using AsteriskCallManagerPluginAPI;

namespace AsteriskCallManager
{
    public interface ICallHistoryManager
    {
        ObservableCollection<IAsteriskCall> CallHistory { get; set; }
        Task ReadFromDiskAsync();
        Task SaveToDiskAsync();
        Task AddItem(IAsteriskCall call);
        Task RemoveItems(params IAsteriskCall[] calls);
        Task ClearAll();
    }
}
