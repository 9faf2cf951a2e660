using AsteriskCallManagerPluginAPI;

namespace AsteriskCallManager
{
    public static class Constants
    {
        public static string CallManagerAppFolder => AsteriskCallManagerGui.AppDataPath;

        public const string AppBasicSettingsFileName = "ACMBasicSettings.cfg";

        /// <summary>
        /// Where the usage statistics are posted.
        /// </summary>
        public const string ApplicationWebhookURL = "https://hooks.callmanager.example/usage";

        /// <summary>
        /// The update feed the updater asks unless the settings name another.
        /// </summary>
        public const string UpdateFeedURL = "https://updates.callmanager.example";
    }
}
