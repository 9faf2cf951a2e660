/*
 * Stored settings for the call history, kept in Calls.cfg. Calls starts as an empty list, not
 * null.
 */
using System.Collections.Generic;
using AsteriskCallManagerPluginAPI;

namespace AsteriskCallManagerEngine.Settings.Calls
{
    public class CallHistorySettings : AppSetting
    {
        public override string FileName
        {
            get
            {
                return "Calls.cfg";
            }
        }

        public List<CallSetting> Calls { get; set; } = new List<CallSetting>();
    }
}
