// Stand-in for UnityEngine.Debug, ILogger, Logger and LogType: log lines go to Console.Out (unless unityLogger.logEnabled is off).
using System;

namespace UnityEngine
{
    public enum LogType
    {
        Error = 0,
        Assert = 1,
        Warning = 2,
        Log = 3,
        Exception = 4
    }

    public interface ILogger
    {
        bool logEnabled { get; set; }

        void Log(LogType logType, object message);
    }

    /// <summary>
    /// Unity's Logger is built around an ILogHandler and also filters by filterLogType; this one
    /// has neither and writes each message straight to Console.Out.
    /// </summary>
    public class Logger : ILogger
    {
        public bool logEnabled { get; set; } = true;

        public void Log(LogType logType, object message)
        {
            if (!logEnabled)
            {
                return;
            }
            string text = message == null ? "Null" : message.ToString();
            switch (logType)
            {
                case LogType.Warning:
                    Console.Out.WriteLine("Warning: " + text);
                    break;
                case LogType.Error:
                case LogType.Assert:
                case LogType.Exception:
                    Console.Out.WriteLine("Error: " + text);
                    break;
                default:
                    Console.Out.WriteLine(text);
                    break;
            }
        }
    }

    public static class Debug
    {
        private static readonly Logger s_Logger = new Logger();

        public static ILogger unityLogger
        {
            get { return s_Logger; }
        }

        public static void Log(object message)
        {
            s_Logger.Log(LogType.Log, message);
        }

        public static void LogWarning(object message)
        {
            s_Logger.Log(LogType.Warning, message);
        }

        public static void LogError(object message)
        {
            s_Logger.Log(LogType.Error, message);
        }

        public static void LogException(Exception exception)
        {
            s_Logger.Log(LogType.Exception, exception);
        }

        internal static void Reset()
        {
            s_Logger.logEnabled = true;
        }
    }
}
