using AsteriskCallManagerPluginAPI;
using FileLoggerHelper;
using System.Threading.Tasks;

namespace OutlookIntegrationPlugin
{
    /// <summary>
    /// Reaches the running plug-in from the settings panel, which is built without one.
    /// </summary>
    public static class HelperClass
    {
        /// <summary>
        /// Set by the plug-in's constructor; the program creates one instance.
        /// </summary>
        internal static OutlookIntegrationPlugin Plugin { get; set; }

        public static void Log(string text) => FileLoggerSimple.Log(text);

        /// <summary>
        /// The plug-in's own settings instance (the one its search reads), or null when there is
        /// no plug-in.
        /// </summary>
        public static Result<T>? TryLoadPluginSettings<T>() where T : AppSetting, new()
            => Plugin == null ? null : Result.Ok(Plugin.GetPluginSetting<T>());

        public static Task<AsteriskCallManagerPluginAPI.Result> SaveSettingsObjectAsync(AppSetting setting)
            => setting.SaveToDiskAsync();

        /// <summary>
        /// The plug-in keeps no error state, so there is nothing to clear.
        /// </summary>
        public static void ClearErrors()
        {
        }

        /// <summary>
        /// Closes the window that shows the settings panel.
        /// </summary>
        public static void UnregisterPlugin() => Plugin?.SettingsWindow?.Close();
    }
}
