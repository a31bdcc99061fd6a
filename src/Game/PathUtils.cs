using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Game
{
    /// <summary>
    /// File path helpers for tools and logs. Paths handed out use '/' as separator.
    /// A console build has no file browser: opening a file or showing a folder only logs the path.
    /// </summary>
    public static class PathUtils
    {
        /// <summary>The directory of a path, or null when the path has none (as Path.GetDirectoryName).</summary>
        public static string GetDirectoryName(string path)
        {
            return Path.GetDirectoryName(path);
        }

        /// <summary>The directory of a path with '/' separators, without a trailing '/'.</summary>
        public static string a(string path)
        {
            string directory = Path.GetDirectoryName(path);
            return directory == null ? string.Empty : directory.Replace("\\", "/");
        }

        /// <summary>The file name of a path without its extension.</summary>
        public static string B(string path)
        {
            return Path.GetFileNameWithoutExtension(path);
        }

        /// <summary>Adds to files every file under folder that matches pattern ('/' separators); a missing folder adds none.</summary>
        public static void A(List<string> files, string folder, string pattern, SearchOption searchOption)
        {
            if (!Directory.Exists(folder))
            {
                return;
            }
            foreach (string file in Directory.GetFiles(folder, pattern, searchOption))
            {
                files.Add(file.Replace("\\", "/"));
            }
        }

        /// <summary>Opens a file in the system's editor; here it only logs the path.</summary>
        public static void A(string path)
        {
            Debug.Log((object)("Open file: " + path));
        }

        /// <summary>Shows a folder in the system's file browser; here it only logs the path.</summary>
        public static void showInExplorer(string path)
        {
            Debug.Log((object)("Show in explorer: " + path));
        }

        /// <summary>The text in double quotes.</summary>
        public static string enquote(string text)
        {
            return "\"" + text + "\"";
        }
    }
}
