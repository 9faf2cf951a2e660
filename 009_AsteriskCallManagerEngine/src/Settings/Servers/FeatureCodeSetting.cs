/*
 * Storable form of a FeatureCode. The two explicit conversions map Description to Name and copy
 * Code, ExactMatch and IsVoiceMail. A round trip therefore keeps these four values, and the
 * conversion back goes through the four-argument constructor.
 */
using AsteriskCallManagerPluginAPI;

namespace AsteriskCallManagerEngine.Settings.Servers
{
    public class FeatureCodeSetting
    {
        public string Name { get; set; }

        public string Code { get; set; }

        public bool ExactMatch { get; set; }

        public bool IsVoiceMail { get; set; }

        public static explicit operator FeatureCodeSetting(FeatureCode featureCode)
        {
            return new FeatureCodeSetting() { Code = featureCode.Code, Name = featureCode.Description, ExactMatch = featureCode.ExactMatch, IsVoiceMail = featureCode.IsVoiceMail };
        }

        public static explicit operator FeatureCode(FeatureCodeSetting featureCodeSetting)
        {
            return new FeatureCode(featureCodeSetting.Name, featureCodeSetting.Code, featureCodeSetting.ExactMatch, featureCodeSetting.IsVoiceMail);
        }
    }
}
