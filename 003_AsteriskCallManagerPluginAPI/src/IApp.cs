using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Controls;

namespace AsteriskCallManagerPluginAPI
{
    /// <summary>
    /// The host program, as the plug-in API reaches it.
    /// </summary>
    public interface IApp
    {
        bool IsACMShuttingDown { get; }
        CancellationTokenSource ShutdownCts { get; }
        Task<Guid> ShowNotificationAsync(UserControl userControl, int? milliseconds = null);
        void CancelNotification(Guid guid);
        Task ShutdownCallManagerAsync();
        void Activate();
    }
}
