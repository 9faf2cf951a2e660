using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Controls;

namespace AsteriskCallManagerPluginAPI
{
    public class AsteriskCallManagerGui : IAsteriskCallManagerGUI
    {
        public TabControl TabControl { get; }

        public static string AppDataPath { get; } = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "Asterisk Call Manager");

        /// <summary>
        /// Adds Tab to Main Window
        /// </summary>
        /// <param name="tabItem">Called Tab</param>
        public void AddMainWindowTab(TabItem tabItem)
        {
            TabControl.Items.Add(tabItem);
        }

        /// <summary>
        /// Removes Tab to Main Window
        /// </summary>
        /// <param name="tabItem">Called Tab</param>
        public void RemoveMainWindowTab(TabItem tabItem)
        {
            TabControl.Items.Remove(tabItem);
        }

        private readonly IApp _app;

        public AsteriskCallManagerGui(IApp app)
        {
            _app = app;
        }

        /// <summary>
        /// Shows a notification in the main window; the Guid it returns cancels it.
        /// </summary>
        public Task<Guid> ShowNotificationAsync(UserControl userControl, int? milliseconds = null)
            => _app.ShowNotificationAsync(userControl, milliseconds);

        public void CancelNotification(Guid guid) => _app.CancelNotification(guid);

        /// <summary>
        /// Closes The Entire Call Manager Application
        /// </summary>
        public Task ShutDownCallManagerAsync() => _app.ShutdownCallManagerAsync();

        /// <summary>
        /// Activates The Call Manager Main Window.
        /// </summary>
        public void Activate() => _app.Activate();
    }
}
