using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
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

        public async Task<Guid> ShowNotificationAsync(UserControl userControl, int? millieSeconds = null)
        {
            return await Globals.MainWindow.Dispatcher.InvokeAsync(async() =>
            {
                var vmNotification = new DismissableNotificationViewModel(() =>
                {
                    Globals.MainWindow.Notifications.Remove(userControl);
                });

                userControl.DataContext = vmNotification;

                Globals.MainWindow.Notifications.Insert(0, userControl);

                if (millieSeconds != null)
                    await Task.Delay(millieSeconds.Value);

                return vmNotification.Id;
            }).Task.Unwrap();
        }

        public void CancelNotification(Guid guid)
        {
            var control = Globals.MainWindow.Notifications.Select(n => (DismissableNotification)n).Single(n => ((DismissableNotificationViewModel) n.DataContext).Id == guid);
            Globals.MainWindow.Notifications.Remove(control);
        }

        /// <summary>
        /// Closes The Entire Call Manager Application
        /// </summary>
        public async Task ShutDownCallManagerAsync()
        {
            foreach (var plugin in AsteriskCallManager.Globals.SettingsSerialize.Plugins)
            {
                ((CallManagerPlugin)plugin.Value).IsRunning = false;
            }

            foreach (var plugin in AsteriskCallManager.Plugins.PluginManager.GetPlugins())
            {
                plugin.Stop();
            }

            await Globals.MainWindow.Dispatcher.InvokeAsync(() =>
            {
                Globals.MainWindow.Close();
            });

            Environment.Exit(0);
        }

        /// <summary>
        /// Activates The Call Manager Main Window.
        /// </summary>
        public void Activate() => Globals.MainWindow.Activate();
    }
}
