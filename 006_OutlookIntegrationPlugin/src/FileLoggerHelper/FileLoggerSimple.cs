using AsteriskCallManagerPluginAPI;
using System;
using System.IO;

namespace FileLoggerHelper
{
    /// <summary>
    /// A plain text log in the program's data folder, written between ReopenLog and CloseLog;
    /// lines logged while it is closed are dropped.
    /// </summary>
    public static class FileLoggerSimple
    {
        private static readonly object _lock = new object();
        private static StreamWriter _writer;

        public static string LogPath => Path.Combine(AsteriskCallManagerGui.AppDataPath, "OutlookIntegrationPlugin.log");

        public static void ReopenLog()
        {
            lock (_lock)
            {
                _writer?.Dispose();
                Directory.CreateDirectory(Path.GetDirectoryName(LogPath));
                _writer = new StreamWriter(LogPath, true) { AutoFlush = true };
            }
        }

        public static void Log(string text)
        {
            lock (_lock)
                _writer?.WriteLine($"{DateTime.Now}: {text}");
        }

        public static void CloseLog()
        {
            lock (_lock)
            {
                _writer?.Dispose();
                _writer = null;
            }
        }
    }
}
