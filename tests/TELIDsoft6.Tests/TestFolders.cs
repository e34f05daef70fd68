using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace TELIDsoft6.Tests
{
    /// <summary>
    /// Points the user folders (settings, documents) of the whole test run at one temporary folder, before any test runs.
    /// </summary>
    internal static class TestFolders
    {
        public static readonly string Root;

        [ModuleInitializer]
        internal static void Initialize()
        {
            // Reading Root runs the static constructor when the module loads, before any test.
            _ = Root;
        }

        static TestFolders()
        {
            // The process id keeps runs side by side apart.
            Root = Path.Combine(Path.GetTempPath(), "TELIDsoft6.Tests." + Environment.ProcessId);
            Directory.CreateDirectory(Root);
            // .NET resolves the special folders on Unix from these variables, so settings and
            // documents land under Root.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Root, "config"));
            Environment.SetEnvironmentVariable("HOME", Root);
        }

        /// <summary>
        /// A new empty folder below the root.
        /// </summary>
        public static string NewFolder()
        {
            string path = Path.Combine(Root, Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path + Path.DirectorySeparatorChar;
        }
    }
}
