/*
 * Formats TimeSpans for logs and status text. ToLongString gives days and then hh:mm:ss, so 1 day
 * 2:03:04 becomes "01 02:03:04".
 */
using System;

namespace OutlookIntegrationPlugin
{
    public static class StopwatchExtensionMethods
    {
        public static string ToLongString(this TimeSpan ts)
        =>
        string.Format("{0:D2} {1:D2}:{2:D2}:{3:D2}",
                        ts.Days, ts.Hours,
                        ts.Minutes, ts.Seconds);
        /// <summary>
        /// Days are dropped, so 26 hours shows as 02:00:00.
        /// </summary>
        public static string ToShortString(this TimeSpan ts)
        => $"{ts.Hours:D2}:{ts.Minutes:D2}:{ts.Seconds:D2}";

    }
}
