using System;
using System.IO;
using System.Runtime.CompilerServices;
using Xunit;

// The tests share one settings folder and its files, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AsteriskCallManager.Tests
{
    /// <summary>
    /// Points the application data folder at a new, empty temporary folder before any test runs.
    /// </summary>
    internal static class TestEnvironment
    {
        public static readonly string ConfigHome = Path.Combine(Path.GetTempPath(), "acm-tests-" + Guid.NewGuid().ToString("N"));

        [ModuleInitializer]
        internal static void Init()
        {
            // The folder must exist, or the application data folder is not found there.
            Directory.CreateDirectory(ConfigHome);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", ConfigHome);
        }
    }
}
