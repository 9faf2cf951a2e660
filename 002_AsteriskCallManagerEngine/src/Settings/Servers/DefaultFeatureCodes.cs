/*
 * Supplies a built-in table of feature codes, each pairing a display name with the dial string
 * that triggers it. The entries are FeatureCode objects built once, before first access, and
 * shared through a single static list. FeatureCodeSetting converts such objects to and from a
 * settings form.
 */
using AsteriskCallManagerPluginAPI;
using System.Collections.Generic;

namespace AsteriskCallManagerEngine.Settings.Servers
{
    /// <summary>
    /// ExactMatch is set on exactly those entries whose code is all digits ("1", "555", "7777",
    /// "666", "411") or a repeated symbol ("**", "##"). Codes are not unique: "**" serves both
    /// directed call pickup and the in-call disconnect code. A search by code alone cannot tell
    /// these two apart and, in list order, meets the pickup entry first.
    /// </summary>
    public static class DefaultFeatureCodes
    {
        /// <summary>
        /// readonly fixes only the field's reference; the list and its entries stay mutable.
        /// Because there is one shared instance, any change made through Codes is seen by every
        /// other user. Entries that omit ExactMatch or IsVoiceMail keep the property's default, and
        /// only the "*97" entry sets IsVoiceMail.
        /// </summary>
        public static readonly List<FeatureCode> Codes = new()
        {
            new (){ Name = "My Voicemail", Code = "*97", IsVoiceMail = true },
            new (){ Name = "Voicemail", Code = "*98", },
            new() { Name = "Direct dial prefix", Code = "1", ExactMatch = true },
            new() { Name = "Blacklist a number", Code = "*30" },
            new() { Name = "Blacklist the last caller", Code = "*32" },
            new() { Name = "Remove a number from the blacklist", Code = "*31" },
            new() { Name = "Call forward all - activate", Code = "*72" },
            new() { Name = "Call forward all - deactivate", Code = "*73" },
            new() { Name = "Call forward all prompting - activate", Code = "*93" },
            new() { Name = "Call forward all prompting - deactivate", Code = "*74" },
            new() { Name = "Call forward busy - activate", Code = "*90" },
            new() { Name = "Call forward busy - deactivate", Code = "*91" },
            new() { Name = "Call forward busy prompting - activate", Code = "*94" },
            new() { Name = "Call forward busy prompting - deactivate", Code = "*92" },
            new() { Name = "Call forward no answer/unavailable - activate", Code = "*52" },
            new() { Name = "Call forward no answer/unavailable - deactivate", Code = "*53" },
            new() { Name = "Call forward no answer/unavailable prompting - activate", Code = "*95" },
            new() { Name = "Call forward toggle", Code = "*96" },
            new() { Name = "Call waiting - activate", Code = "*70" },
            new() { Name = "Call waiting - deactivate", Code = "*71" },
            new() { Name = "Conference status", Code = "*87" },
            new() { Name = "Contact manager speed dials", Code = "*10" },
            new() { Name = "Asterisk general call pickup", Code = "*8" },
            new() { Name = "ChanSpy", Code = "555", ExactMatch = true },
            new() { Name = "Directed call pickup", Code = "**", ExactMatch = true },
            new() { Name = "In-call Asterisk attended transfer", Code = "*2" },
            new() { Name = "In-call Asterisk blind transfer", Code = "##", ExactMatch = true },
            new() { Name = "In-call Asterisk disconnect code", Code = "**", ExactMatch = true },
            new() { Name = "In-call Asterisk toggle call recording", Code = "*1" },
            new() { Name = "Simulate Incoming Call", Code = "7777", ExactMatch = true },
            new() { Name = "Perform dictation", Code = "*34" },
            new() { Name = "Email completed dictation", Code = "*35" },
            new() { Name = "DND activate", Code = "*78" },
            new() { Name = "DND deactivate", Code = "*79" },
            new() { Name = "DND toggle", Code = "*76" },
            new() { Name = "Dial system fax", Code = "666", ExactMatch = true },
            new() { Name = "Find-me follow toggle", Code = "*21" },
            new() { Name = "Wake up calls", Code = "*68" },
            new() { Name = "Call trace", Code = "*69" },
            new() { Name = "Echo test", Code = "*43" },
            new() { Name = "Speak your extension number", Code = "*65" },
            new() { Name = "Speaking clock", Code = "*60" },
            new() { Name = "Intercom prefix", Code = "*80" },
            new() { Name = "User intercom allow", Code = "*54" },
            new() { Name = "User intercom disallow", Code = "*55" },
            new() { Name = "Park to your assigned lot", Code = "*88" },
            new() { Name = "Pickup parked call prefix", Code = "*85" },
            new() { Name = "Phone book dial-by-name directory", Code = "411", ExactMatch = true },
            new() { Name = "Login/logout of queue", Code = "*45" },
            new() { Name = "Playback queue caller count", Code = "*47" },
            new() { Name = "Queue pause toggle", Code = "*46" },
            new() { Name = "Set user speed dial", Code = "*75" },
            new() { Name = "Speeddial prefix", Code = "*0" },
        };
    }
}
