/*
 * Groups window behaviour flags, error reporting, the update source and call counts under
 * IAppSetting.
 */
using AsteriskCallManager.Updater;
using AsteriskCallManagerPluginAPI;

namespace AsteriskCallManager
{
    /// <summary>
    /// The user's general options.
    /// </summary>
    public interface IACMBasicSettings : IAppSetting
    {
        bool MinimizeMainWindowOnConnect { get; set; }
        bool ShowOutgoingCallerIdPromptBeforePlacingCall { get; set; }
        bool AllowMultipleInstances { get; set; }
        bool MinimizeOnLastCall { get; set; }
        bool MaximizeOnIncoming { get; set; }
        bool ShowRolodexWindowOnConnect { get; set; }
        bool ReportErrorsAnonymously { get; set; }
        /// <summary>
        /// ApplicationUpdater lowercases this name into the last path segment of the feed address;
        /// for example, Beta asks {feed}/beta.
        /// </summary>
        UpdateChannel UpdateRepository { get; set; }
        /// <summary>
        /// ApplicationUpdater uses the built-in feed address when this is null, and trims a
        /// trailing slash otherwise.
        /// </summary>
        string UpdateFeedUrl { get; set; }
        int CallHistoryMax { get; set; }
        int? TotalAppCalls { get; set; }
        string LastConnectedPhoneUserAgent { get; set; }
    }
}
