using System;
using System.Collections.Generic;
using System.Text;

namespace AsteriskCallManagerPluginAPI
{
    public class AMIMessage : Dictionary<string, string>
    {
        public string RawMessage { get; }

        public string ActionId { get; }

        public T TryGetValue<T>(string key, T fallback = default)
        {
            if (!ContainsKey(key)) return fallback;

            var value = this[key];

            try
            {
                return (T)Convert.ChangeType(value, typeof(T));
            }
            catch (Exception ex)
            {
                return fallback;
            }
        }

        public AMIMessage Copy()
        {
            return (AMIMessage)MemberwiseClone();
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            foreach (var kvp in this)
                sb.AppendLine($"{kvp.Key}: {kvp.Value}");
            return sb.ToString();
        }
    }
}
