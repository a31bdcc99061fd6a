using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Text;
using App.Trees;
using ni.utils.str;

namespace ni.utils.log
{
    /// <summary>
    /// The engine's log. Application.Logger (Game2.Get*Logger) sends its lines here.
    /// A line goes to the Unity console by its severity (Debug.Log / LogWarning / LogError / LogException) and is kept
    /// for the log file, which NILoggerAppWindow writes out (added by Game2.SetLoggingEnabled(true)).
    /// Nothing is logged while Unity logging is off (Game2.SetLoggingEnabled(false)), nor for a category named by the
    /// SuppressionConfig given to setConfig (Common/Config/loggerConfig: {"suppress": [{"channel": "core"}, ...]}).
    /// Each kept line names the method that logged: the first caller that is neither NILogger nor marked
    /// [StackTraceIgnore]; when that method is marked [LogUnityOnly], the line goes to the Unity console only.
    /// The colour is the one the line would have in the Unity console; the console here shows plain text.
    /// </summary>
    public static class NILogger
    {
        /// <summary>Lines kept for the log file at most; the oldest ones are dropped while nothing writes them out.</summary>
        public const int MaxPendingLines = 10000;

        private static readonly object myLock = new object();
        private static readonly HashSet<string> mySuppressedChannels = new HashSet<string>(StringComparer.Ordinal);
        private static readonly Queue<string> myPendingLines = new Queue<string>();

        /// <summary>Sets the categories (channels) not to log; null suppresses none.</summary>
        public static void setConfig(SuppressionConfig config)
        {
            lock (myLock)
            {
                mySuppressedChannels.Clear();
                if (config == null)
                {
                    return;
                }

                foreach (SuppressedChannel channel in config.Suppressions)
                {
                    if (channel != null && !string.IsNullOrEmpty(channel.Channel))
                    {
                        mySuppressedChannels.Add(channel.Channel);
                    }
                }
            }
        }

        /// <summary>
        /// Logs a message. args are the values for the {0}, {1}... places of the message; nested arrays are taken
        /// apart, and a first value that is the message itself (as Application.Logger passes it) is skipped.
        /// </summary>
        [StackTraceIgnore]
        public static void log(string color, Str category, UnityEngine.Object context, LogSeverity severity, string message, object[] args)
        {
            write(category, context, severity, format(message, args), null);
        }

        /// <summary>Logs an exception (its type, message and stack trace).</summary>
        [StackTraceIgnore]
        public static void log(string color, Str category, UnityEngine.Object context, LogSeverity severity, Exception exception, object[] args)
        {
            write(category, context, severity, exception == null ? "null" : exception.ToString(), exception);
        }

        /// <summary>Takes the lines kept since the last call (for NILoggerAppWindow), oldest first.</summary>
        internal static List<string> takePendingLines()
        {
            lock (myLock)
            {
                List<string> lines = new List<string>(myPendingLines);
                myPendingLines.Clear();
                return lines;
            }
        }

        private static bool isSuppressed(Str category)
        {
            if (Str.isNullOrEmpty(category))
            {
                return false;
            }

            lock (myLock)
            {
                return mySuppressedChannels.Contains(category.String);
            }
        }

        private static void write(Str category, UnityEngine.Object context, LogSeverity severity, string text, Exception exception)
        {
            if (!UnityEngine.Debug.unityLogger.logEnabled || isSuppressed(category))
            {
                return;
            }

            MethodBase caller = findCaller();
            string categoryName = Str.isNullOrEmpty(category) ? string.Empty : category.String;
            string contextName = (object)context == null ? null : context.name;

            string body = contextName == null ? text : text + " (" + contextName + ")";
            string consoleLine = categoryName.Length > 0 ? "[" + categoryName + "] " + body : body;

            switch (severity)
            {
                case LogSeverity.Warning:
                    UnityEngine.Debug.LogWarning(consoleLine);
                    break;
                case LogSeverity.Error:
                    UnityEngine.Debug.LogError(consoleLine);
                    break;
                case LogSeverity.Exception:
                    if (exception != null)
                    {
                        UnityEngine.Debug.LogException(exception);
                    }
                    else
                    {
                        UnityEngine.Debug.LogError(consoleLine);
                    }
                    break;
                default:
                    UnityEngine.Debug.Log(consoleLine);
                    break;
            }

            if (caller != null && caller.IsDefined(typeof(LogUnityOnlyAttribute), false))
            {
                return;
            }

            StringBuilder fileLine = new StringBuilder();
            fileLine.Append(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture));
            fileLine.Append(' ').Append(severity.ToString());
            if (categoryName.Length > 0)
            {
                fileLine.Append(" [").Append(categoryName).Append(']');
            }
            if (caller != null)
            {
                fileLine.Append(' ').Append(caller.DeclaringType != null ? caller.DeclaringType.FullName + "." : string.Empty).Append(caller.Name);
            }
            fileLine.Append(": ").Append(body);

            lock (myLock)
            {
                myPendingLines.Enqueue(fileLine.ToString());
                while (myPendingLines.Count > MaxPendingLines)
                {
                    myPendingLines.Dequeue();
                }
            }
        }

        private static MethodBase findCaller()
        {
            StackTrace trace = new StackTrace(1, false);
            for (int i = 0; i < trace.FrameCount; i++)
            {
                MethodBase method = trace.GetFrame(i).GetMethod();
                if (method == null || method.DeclaringType == typeof(NILogger))
                {
                    continue;
                }
                if (method.IsDefined(typeof(StackTraceIgnoreAttribute), false))
                {
                    continue;
                }
                return method;
            }
            return null;
        }

        private static string format(string message, object[] args)
        {
            if (message == null)
            {
                message = "null";
            }

            List<object> values = new List<object>();
            flatten(args, values);
            if (values.Count > 0 && values[0] is string && string.Equals((string)values[0], message, StringComparison.Ordinal))
            {
                values.RemoveAt(0);
            }
            if (values.Count == 0)
            {
                return message;
            }

            if (message.IndexOf('{') >= 0)
            {
                try
                {
                    return string.Format(CultureInfo.InvariantCulture, message, values.ToArray());
                }
                catch (FormatException)
                {
                }
            }

            StringBuilder text = new StringBuilder(message);
            text.Append(" |");
            foreach (object value in values)
            {
                text.Append(' ').Append(value == null ? "null" : Convert.ToString(value, CultureInfo.InvariantCulture));
            }
            return text.ToString();
        }

        private static void flatten(object[] args, List<object> values)
        {
            if (args == null)
            {
                return;
            }

            foreach (object value in args)
            {
                object[] nested = value as object[];
                if (nested != null)
                {
                    flatten(nested, values);
                }
                else
                {
                    values.Add(value);
                }
            }
        }
    }
}
