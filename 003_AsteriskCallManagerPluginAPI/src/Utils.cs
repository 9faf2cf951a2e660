using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text;

namespace AsteriskCallManagerPluginAPI
{
    /// <summary>
    /// Phone number helpers and the running program's name and version.
    /// </summary>
    public static class Utils
    {
        private static Assembly EntryAssembly => Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();

        public static string ApplicationName => EntryAssembly.GetName().Name;

        /// <summary>
        /// Major number only, e.g. version 3.2.1 gives "v3".
        /// </summary>
        public static string ApplicationVersion => "v" + EntryAssembly.GetName().Version?.Major;

        public static string ApplicationNameAndVersion => ApplicationName + " " + ApplicationVersion;

        /// <summary>
        /// "Debug Version" for a debug build of the program, null for a production build.
        /// </summary>
        public static string DevBuildType =>
            EntryAssembly.GetCustomAttribute<DebuggableAttribute>()?.IsJITOptimizerDisabled == true ? "Debug Version" : null;

        /// <summary>
        /// Keeps the characters a phone can dial: digits, * and #.
        /// </summary>
        public static string GetDialableChars(string number)
            => new string((number ?? string.Empty).Where(c => char.IsAsciiDigit(c) || c == '*' || c == '#').ToArray());

        public static string GetDigitsOnly(string number)
            => new string((number ?? string.Empty).Where(char.IsAsciiDigit).ToArray());

        /// <summary>
        /// Letters become their keypad digits, e.g. "1-800-FLOWERS" gives "18003569377"; other
        /// characters that can't be dialled are dropped.
        /// </summary>
        public static string ConvertToDialable(string text)
        {
            const string keypad = "22233344455566677778889999";
            var sb = new StringBuilder();
            foreach (var c in (text ?? string.Empty).ToUpperInvariant())
            {
                if (c >= 'A' && c <= 'Z')
                    sb.Append(keypad[c - 'A']);
                else if (char.IsAsciiDigit(c) || c == '*' || c == '#')
                    sb.Append(c);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Ten digits, with or without a leading 1, read as (555) 123-4567; anything else is
        /// returned as given.
        /// </summary>
        public static string FormatFancyPhoneNumber(string number)
        {
            var digits = GetDigitsOnly(number);
            if (digits.Length == 11 && digits[0] == '1')
                digits = digits.Substring(1);
            return digits.Length == 10
                ?  $"({digits.Substring(0, 3)}) {digits.Substring(3, 3)}-{digits.Substring(6)}"
                : number;
        }
    }
}
