/*
 * Stores per-plugin settings: a name, an enabled flag and the plugin's search sources, each source
 * identified by a Guid and enabled by default.
 */
using System;
using System.Collections.Generic;

namespace AsteriskCallManagerPluginAPI
{
    public class PluginSearchSource
    {
        private PluginSearchSource()
        {
            Enabled = true;
            Name = string.Empty;
        }

        public PluginSearchSource(Guid id, string name)
        {
            Id = id;
            Name = name;
            Enabled = true;
        }

        public string Name { get; set; }
        public Guid Id { get; set; } = Guid.Empty;
        public bool Enabled { get; set; } = true;
    }


    [Serializable]
    public class PluginSetting
    {
        public string Name { get; set; }

        public bool IsEnabled { get; set; }

        public static PluginSetting FromIPlugin(IPlugin plugin)
        {
            // The search-source list object that the plugin returns is assigned as it is, without
            // making a copy.
            return new PluginSetting() { Name = plugin.Name, IsEnabled = plugin.IsEnabled, PluginSearchSources = plugin.PluginSearchSources };
        }

        public List<PluginSearchSource> PluginSearchSources { get; set; } = new List<PluginSearchSource>();
    }

}
