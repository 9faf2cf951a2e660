/*
 * Persisted plugin settings: the contact cache, the sync interval in hours and the last import
 * time, stored as OutlookPluginSettings.json.
 */
using AsteriskCallManagerPluginAPI;
using System;
using System.Collections.Generic;

namespace OutlookIntegrationPlugin
{
    public class OutlookPluginSettings : AppSetting
    {
        public override string FileName => $"{GetType().Name}.json";
        public List<CachedContact> Contacts { get; set; }
        public double SyncEvery { get; set; } = 24;
        public DateTime LastImportTime { get; set; }
    }
}
