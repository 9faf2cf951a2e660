using System;
using System.IO;
using AsteriskCallManagerPluginAPI;

namespace ObleLia
{
    /// <summary>
    /// Appends the plug-in's errors to LGPlugin.log in the program's data folder.
    /// </summary>
    public static class MasterLogger
    {
        private static readonly string LogPath = Path.Combine(AsteriskCallManagerGui.AppDataPath, "LGPlugin.log");

        public static void LogError(string message)
        {
            try
            {
                Directory.CreateDirectory(AsteriskCallManagerGui.AppDataPath);
                File.AppendAllText(LogPath, $"{DateTime.Now:O} ERROR {message}{Environment.NewLine}");
            }
            catch (Exception)
            {
                // A failed log write must not break the caller.
            }
        }
    }
}
