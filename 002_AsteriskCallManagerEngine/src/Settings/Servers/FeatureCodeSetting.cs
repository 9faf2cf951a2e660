/*
 * Mirrors FeatureCode with the same four properties. The explicit casts copy each property across
 * in either direction, so a value survives a round trip unchanged.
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

        /// <summary>
        /// A null argument throws NullReferenceException, because the property reads dereference
        /// it; the reverse cast behaves the same way.
        /// </summary>
        public static explicit operator FeatureCodeSetting(FeatureCode featureCode)
        {
            return new FeatureCodeSetting()
            {
                Name = featureCode.Name,
                Code = featureCode.Code,
                ExactMatch = featureCode.ExactMatch,
                IsVoiceMail = featureCode.IsVoiceMail
            };
        }
        public static explicit operator FeatureCode(FeatureCodeSetting featureCodeSetting)
        {
            return new FeatureCode()
            {
                Name = featureCodeSetting.Name,
                Code = featureCodeSetting.Code,
                ExactMatch = featureCodeSetting.ExactMatch,
                IsVoiceMail = featureCodeSetting.IsVoiceMail
            };
        }
    }
}
