/*
 * Supplies the About window with the application name and version, and the entry assembly's
 * version, which is null when there is no entry assembly.
 */
using AsteriskCallManagerPluginAPI;

namespace AsteriskCallManager
{
    public class AboutWindowViewModel : ObservableObject
    {
        public string ApplicationNameAndVersion => Utils.ApplicationNameAndVersion;

        public string Version => (System.Reflection.Assembly.GetEntryAssembly()?.GetName().Version)?.ToString();
    }
}
