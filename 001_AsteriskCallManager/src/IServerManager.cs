/*
 * Contract for the AMI servers: an observable list loaded from disk or from configuration, which
 * takes the phone manager, and saved back to disk.
 */
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using AsteriskCallManagerPluginAPI;

namespace AsteriskCallManager
{
    public interface IServerManager
    {
        ObservableCollection<AMIServer> Servers { get; set; }
        bool PreventAdding { get; set; }
        bool PreventAutoUpdate { get; set; }
        string QueueLoginFeatureCode { get; set; }
        string QueueLogoutFeatureCode { get; set; }
        Task LoadFromDiskAsync();
        Task SaveToDiskAsync();
        Task LoadFromConfigurationAsync(IPhoneManager phoneManager);
    }
}
