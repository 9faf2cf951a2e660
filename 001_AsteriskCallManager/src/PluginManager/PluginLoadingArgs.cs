using System;

namespace AsteriskCallManager.PluginManager
{
    /// <summary>
    /// A progress message while the plug-ins load.
    /// </summary>
    public class PluginLoadingArgs : EventArgs
    {
        public PluginLoadingArgs(string message)
        {
            Message = message;
        }

        public string Message { get; }
    }
}
