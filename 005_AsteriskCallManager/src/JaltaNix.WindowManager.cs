using System;
using System.Windows;
using AsteriskCallManagerEngine;
using AsteriskCallManagerPluginAPI;
using AsteriskCallManagerPluginAPI.Logging;

namespace AsteriskCallManager
{
    /// <summary>
    /// The WindowManager class.
    /// </summary>
    public class WindowManager : IWindowManager
    {
        /// <summary>
        /// Resolved by type with the full type name as the registration name, so windows must be
        /// registered under that name.
        /// </summary>
        public T CreateWindow<T>()
        {
            object newWindow = ApplicationRuntime.UnityContainer.Instance.Resolve(typeof(T), typeof(T).FullName);

            return (T)newWindow;
        }

        public void ShowPluginManagerWindow(Window window)
        {
            if(window is null)
            {
                ApplicationRuntime.Logger.Warning(this, "A null object reference was supplied to the WindowManager.ShowPluginManagerWindow command.");
                return;
            }
            
            // Trim only removes outer spaces when the last value is empty.
            window.Title = $"Plugin Manager | {ApplicationRuntime.MiniConsolePortal.ShortName} | {ApplicationRuntime.Configuration.AppStartupMode}".Trim();

            // An administrator outside "Admin" startup mode gets the no-connection title instead.
            if (AsteriskCallManager.Utils.IsUserAdministrator() && ApplicationRuntime.Configuration.AppStartupMode != "Admin")
            {
                window.Title = "Plugin Manager | No Connection";
            }

            // Activate after Show brings the window to the front even if it was already open.
            window.Show();
            window.Activate();
        }

        public void ShowDockableToolbar()
        {
           
        }

        public void ShowACMWindow()
        {
            

        }
    }
}
