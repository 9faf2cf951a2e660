/*
 * Parses an Asterisk Manager Interface text message into a map whose keys ignore case, and keeps
 * the raw text. It can also convert one field to a typed value, copy the message, or write it back
 * out in the same line format.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace AsteriskCallManagerPluginAPI
{
    public class AMIMessage : Dictionary<string, string>
    {
        public AMIMessage() : base(StringComparer.OrdinalIgnoreCase)
        {
        }

        /// <summary>
        /// Reads "Key: Value" lines; a line without a colon, such as the server's banner, is
        /// skipped, and a repeated key keeps its last value.
        /// </summary>
        public AMIMessage(string rawMessage) : this()
        {
            RawMessage = rawMessage;
            // Splitting on '\n' leaves a trailing '\r' on each line; the Trim calls remove it,
            // along with spaces around the key and the value.
            foreach (var line in rawMessage.Split('\n'))
            {
                var colon = line.IndexOf(':');
                if (colon > 0)
                    this[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
            }
        }

        private AMIMessage(AMIMessage other) : base(other, StringComparer.OrdinalIgnoreCase)
        {
            RawMessage = other.RawMessage;
        }

        public string RawMessage { get; }

        public string ActionId => TryGetValue("ActionID", out var actionId) ? actionId : null;

        public T TryGetValue<T>(string key, T fallback = default)
        {
            if (!ContainsKey(key)) return fallback;

            var value = this[key];

            try
            {
                // Example: "Port: 5038" read as int gives 5038, while "abc" read as int throws
                // inside ChangeType and the fallback comes back.
                return (T)Convert.ChangeType(value, typeof(T));
            }
            catch (Exception)
            {
                return fallback;
            }
        }

        public AMIMessage Copy()
        {
            return new AMIMessage(this);
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            // Each header ends with CRLF, and the empty line appended after the loop closes the
            // message.
            foreach (var kvp in this)
                sb.Append($"{kvp.Key}: {kvp.Value}\r\n");
            return sb.Append("\r\n").ToString();
        }
    }
}
