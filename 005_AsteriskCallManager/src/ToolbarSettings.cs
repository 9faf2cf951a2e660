/*
 * Saved options for the dockable toolbar: on-top, open-with-app, docking state, position, edge,
 * width and whether calls show. They are kept as an app setting under their own JSON file name.
 */
using System;

namespace AsteriskCallManager
{
    [Serializable]
    public class ToolbarSettings : AsteriskCallManagerPluginAPI.AppSetting, IToolbarSettings
    {
        public override string FileName => "toolbarsettings.json";
        public bool KeepOnTop { get; set; } = false;
        public bool OpenWithApp { get; set; }
        public bool IsDocked { get; set; }
        public double? X { get; set; }
        public double? Y { get; set; }
        /// <summary>
        /// Defaults to the top edge when no saved value exists.
        /// </summary>
        public int Edge { get; set; } = (int)DockingWindow.Edge.Top;
        public double? Width { get; set; }
        public bool ShowCalls { get; set; }
    }
}
