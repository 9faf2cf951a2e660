/*
 * Contract for the user's phones: an observable list loaded against the given AMI servers and
 * saved back, with flags and queue feature codes.
 */
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using AsteriskCallManagerPluginAPI;

namespace AsteriskCallManager
{
    public interface IPhoneManager
    {
        ObservableCollection<Phone> Phones { get; set; }
        /// <summary>
        /// While true, PhoneUserControlViewModel also disables editing and deleting phones.
        /// </summary>
        bool PreventAdding { get; set; }
        bool PreventAutoUpdate { get; set; }
        string QueueLoginFeatureCode { get; set; }
        string QueueLogoutFeatureCode { get; set; }
        Task LoadFromDiskAsync(ObservableCollection<AMIServer> amiServers);
        Task SaveToDiskAsync();
    }
}
