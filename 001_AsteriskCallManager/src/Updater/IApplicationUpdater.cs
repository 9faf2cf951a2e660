/*
 * Contract that ApplicationUpdater implements: check the feed, install a found update, check
 * periodically, and notify changes for binding.
 */
using System.ComponentModel;
using System.Threading.Tasks;

namespace AsteriskCallManager.Updater
{
    public interface IApplicationUpdater : INotifyPropertyChanged
    {
        bool IsUpdateAvailable { get; }
        Task<bool> CheckForUpdateAsync(bool userInitiated);
        Task InstallUpdate();
        void StartPeriodicCheckForUpdates();
    }
}
