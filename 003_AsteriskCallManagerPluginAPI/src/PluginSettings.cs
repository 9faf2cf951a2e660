/*
 * Keeps the stored settings for every plugin, with a fixed file name supplied to the AppSetting
 * base.
 */
using System.Collections.Generic;

namespace AsteriskCallManagerPluginAPI
{
    public class PluginSettings : AppSetting
    {
        public List<PluginSetting> StoredPluginSettings { get; set; }

        public override string FileName
        {
            get
            {
                return "ACMUserData2.dat";
            }
        }

        public PluginSettings()
        {
            StoredPluginSettings = new List<PluginSetting>();
        }

        /// <summary>
        /// Appends one entry per plugin without checking for existing entries, so calling it again
        /// with the same plugins adds duplicates.
        /// </summary>
        public void AddPlugins(IEnumerable<IPlugin> plugins)
        {
            foreach(var plugin in plugins)
            {
                StoredPluginSettings.Add(PluginSetting.FromIPlugin(plugin));
            }
        }
    }
}
