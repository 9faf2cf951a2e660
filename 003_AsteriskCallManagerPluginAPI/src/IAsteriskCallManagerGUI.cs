using System;
using System.Threading.Tasks;
using System.Windows.Controls;

namespace AsteriskCallManagerPluginAPI
{
    /// <summary>
    /// What a plug-in may ask of the program's window.
    /// </summary>
    public interface IAsteriskCallManagerGUI
    {
        Task<Guid> ShowNotificationAsync(UserControl userControl, int? milliseconds = null);
        void CancelNotification(Guid guid);
        Task ShutDownCallManagerAsync();
        void Activate();
    }
}
