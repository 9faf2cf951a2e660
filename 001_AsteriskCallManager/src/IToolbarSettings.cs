using AsteriskCallManagerPluginAPI;

namespace AsteriskCallManager
{
    /// <summary>
    /// Where and how the dockable toolbar is shown.
    /// </summary>
    public interface IToolbarSettings : IAppSetting
    {
        bool KeepOnTop { get; set; }
        bool OpenWithApp { get; set; }
        bool IsDocked { get; set; }
        double? X { get; set; }
        double? Y { get; set; }
        int Edge { get; set; }
        double? Width { get; set; }
        bool ShowCalls { get; set; }
    }
}
