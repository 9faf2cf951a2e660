/*
 * Holds the built-in feature codes, each a description paired with a dial string. ServerSetting's
 * explicit conversion to AMIServer falls back on this list when a stored server has no feature
 * code settings. The last three entries pass the extra arguments as ExactMatch and IsVoiceMail,
 * the same order FeatureCodeSetting uses with this constructor.
 */
using System.Collections.Generic;
using AsteriskCallManagerPluginAPI;

namespace AsteriskCallManagerEngine.Settings.Servers
{
    /// <summary>
    /// The codes are not unique. *52 and *53 each appear under an "Activate" name and an
    /// "Activation" name, and *97 appears as both Voicemail and Voicemail Direct. Matching by code
    /// alone can therefore hit more than one entry.
    /// </summary>
    public static class DefaultFeatureCodes
    {
        /// <summary>
        /// Only the reference is readonly: adding or removing items changes the defaults for every
        /// later conversion. Voicemail Person is the one entry that passes ExactMatch as false. The
        /// initializers set IsVoiceMail to true again after the constructor has received it.
        /// </summary>
        public static readonly List<FeatureCode> Codes = new List<FeatureCode>()
        {
            new FeatureCode("Transfer","#1"),
            new FeatureCode("Transfer Default","#0"),
            new FeatureCode("Call Forward Activate","*72"),
            new FeatureCode("Call Forward Busy Activate","*90"),
            new FeatureCode("Call Forward Busy Deactivate","*92"),
            new FeatureCode("Call Forward Deactivate","*73"),
            new FeatureCode("Call Forward No Answer Activate","*52"),
            new FeatureCode("Call Forward No Answer Deactivate","*53"),
            new FeatureCode("Call Pickup","*8"),
            new FeatureCode("Caller ID Blocking Activation","*67"),
            new FeatureCode("Caller ID Blocking Deactivation","*68"),
            new FeatureCode("Call Forward No Answer Activation","*52"),
            new FeatureCode("Call Forward No Answer Deactivation","*53"),
            new FeatureCode("Call Recording","*755"),
            new FeatureCode("DND Activate","*78"),
            new FeatureCode("DND Deactivate","*79"),
            new FeatureCode("Redial Last Number","*83"),
            new FeatureCode("Retrieve Parked Call","*9"),
            new FeatureCode("User Logoff","*11"),
            new FeatureCode("Toggle DND","*76"),
            new FeatureCode("Remove DND AOR","*77"),
            new FeatureCode("Phone Monitor Toggle","*44"),
            new FeatureCode("PM Directed Intercept","**"),
            new FeatureCode("Spy Enable/Disable","#747"),
            new FeatureCode("Page","#7"),
            new FeatureCode("Extension to Cell","*43"),
            new FeatureCode("Inbound/Outbound","*456"),
            new FeatureCode("Self Extension","*95"),
            new FeatureCode("Call Block Toggle","*54"),
            new FeatureCode("Inbound Fax","*55226"),
            new FeatureCode("Volume Up","*55"),
            new FeatureCode("Volume Down","*66"),
            new FeatureCode("Voicemail","*97", true, true) { IsVoiceMail = true }, 
            new FeatureCode("Voicemail Direct","*97", true, true) { IsVoiceMail = true },
            new FeatureCode("Voicemail Person","*98*", false, true) { IsVoiceMail = true },
        };
    }
}
