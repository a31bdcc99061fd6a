using System.IO;
using System.Runtime.CompilerServices;
using UnityEngine;
using Xunit;

// The game and the stand-in keep static state (Game2, the object tree, Time, Input): run the tests one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    internal static class TestSetup
    {
        /// <summary>
        /// CallerFilePath fills in this file's path when it is compiled. The root is therefore the
        /// folder above tests, whatever the working directory.
        /// </summary>
        public static readonly string RepositoryRoot = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(sourceFile()), ".."));
        public static readonly string GameResources = Path.Combine(RepositoryRoot, "src", "Assets", "Resources");

        private static string sourceFile([CallerFilePath] string path = null)
        {
            return path;
        }

        // Points the stand-in at the game's data, as the player does, and its data path at a fresh folder.
        [ModuleInitializer]
        internal static void Initialize()
        {
            PlayerHost.ResourcesPath = GameResources;
            // The process id in the folder name keeps two runs at once from sharing a data folder.
            string data = Path.Combine(Path.GetTempPath(), "taltedex-tests-" + System.Environment.ProcessId);
            Directory.CreateDirectory(data);
            PlayerHost.DataPath = data;
        }

        // A new empty folder under the data path.
        public static string NewFolder(string name)
        {
            // A fresh Guid suffix, so calling twice with one name gives two different folders.
            string dir = Path.Combine(PlayerHost.DataPath, name + "-" + System.Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }
    }
}
