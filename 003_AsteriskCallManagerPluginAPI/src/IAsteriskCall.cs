/*
 * Describes one channel shown as a call: its Channel name and UniqueId, its begin, end and hold
 * times, its CallState and UI flags, and read-only strings formatted for display. Client reaches
 * the IAMIClient whose methods act on calls.
 */
using System;
using System.ComponentModel;

namespace AsteriskCallManagerPluginAPI
{
    /// <summary>
    /// One Asterisk channel the program shows as a call.
    /// </summary>
    public interface IAsteriskCall : INotifyPropertyChanged
    {
        IAMIClient Client { get; }
        string Channel { get; set; }
        string UniqueId { get; set; }
        DateTime BeginTime { get; set; }
        DateTime? EndTime { get; set; }
        DateTime? HoldStartTime { get; set; }
        CallState State { get; set; }
        bool CallIgnored { get; set; }
        bool IsSelected { get; set; }
        string TotalTimeString { get; }
        string HoldTimeString { get; }
        string CurrentStateTimeString { get; }
        string CurrentStateTimeDescription { get; }
        void HangupAsync();
    }
}
