using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine;

namespace ni.utils.log.ui
{
    /// <summary>
    /// Writes the engine log to a file. Game2.SetLoggingEnabled(true) adds it to the boot manager's GameObject and
    /// calls asyncWriteLogsToFile every second on Game2.Scheduler (a background thread); SetLoggingEnabled(false)
    /// destroys it, and what is left is written then.
    /// The file is "log_yyyy-MM-dd_HH-mm-ss.txt" (the time of the first write) in getOrCreateLogsDir(): one line per
    /// NILogger line, "time severity [category] Caller.Method: text", UTF-8.
    /// </summary>
    public class NILoggerAppWindow : MonoBehaviour
    {
        public const string LogsDirName = "logs";

        private readonly object myWriteLock = new object();
        private string myLogFilePath;

        /// <summary>The folder of the log files, Game2.DataPath()/logs; made when missing.</summary>
        public static string getOrCreateLogsDir()
        {
            string dataPath;
            try
            {
                dataPath = global::Application.Game2.DataPath();
            }
            catch (Exception)
            {
                dataPath = null;
            }
            if (string.IsNullOrEmpty(dataPath))
            {
                dataPath = UnityEngine.Application.persistentDataPath;
            }

            string dir = Path.Combine(dataPath, LogsDirName).Replace("\\", "/");
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>Appends the lines logged since the last call to the log file. Safe to call from any thread.</summary>
        public void asyncWriteLogsToFile()
        {
            lock (myWriteLock)
            {
                List<string> lines = NILogger.takePendingLines();
                if (lines.Count == 0)
                {
                    return;
                }

                if (myLogFilePath == null)
                {
                    string name = "log_" + DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss", CultureInfo.InvariantCulture) + ".txt";
                    myLogFilePath = Path.Combine(getOrCreateLogsDir(), name).Replace("\\", "/");
                }

                StringBuilder text = new StringBuilder();
                foreach (string line in lines)
                {
                    text.Append(line).Append('\n');
                }

                try
                {
                    File.AppendAllText(myLogFilePath, text.ToString(), new UTF8Encoding(false));
                }
                catch (IOException e)
                {
                    UnityEngine.Debug.LogWarning("NILoggerAppWindow: cannot write " + myLogFilePath + ": " + e.Message);
                }
                catch (UnauthorizedAccessException e)
                {
                    UnityEngine.Debug.LogWarning("NILoggerAppWindow: cannot write " + myLogFilePath + ": " + e.Message);
                }
            }
        }

        private void OnDestroy()
        {
            asyncWriteLogsToFile();
        }
    }
}
