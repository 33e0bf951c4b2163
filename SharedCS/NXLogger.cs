using System;
using System.IO;

namespace SharedCS
{
    /// <summary>
    /// Writes the program's log file: one entry per call, with time, level and message, in the Logs
    /// folder beside the program's databases.
    /// </summary>
    public static class NXLogger
    {
        private const string LogFileName = "ExchangeOptimiser.log";
        private static readonly object _sync = new object();

        /// <summary>
        /// Kept per thread: callers read it right after logging on the same thread, to pass it on
        /// to the event log, and another thread's entry must not take its place.
        /// </summary>
        [ThreadStatic]
        private static string _lastMessage;

        public static void LogTrace(string msg) { Write("TRACE", msg); }
        public static void LogDebug(string msg) { Write("DEBUG", msg); }
        public static void LogInfo(string msg) { Write("INFO", msg); }
        public static void LogWarning(string msg) { Write("WARN", msg); }
        public static void LogError(string msg) { Write("ERROR", msg); }
        public static void LogFatal(string msg) { Write("FATAL", msg); }

        public static void LogException(Exception ex)
        {
            LogException(ex, false, string.Empty, string.Empty);
        }

        /// <summary>
        /// One entry with the caller's message and context, then the exception's type, message and
        /// stack (with any inner exceptions). A fatal exception is logged at the FATAL level.
        /// </summary>
        public static void LogException(Exception ex, bool isFatal, string msg, string context)
        {
            string text = string.Format("{0} {1}", msg, context).Trim();
            text = (text.Length > 0 ? text + Environment.NewLine : string.Empty) + ex;
            Write(isFatal ? "FATAL" : "ERROR", text);
        }

        /// <summary>
        /// The text of the last entry this thread wrote (empty before the first).
        /// </summary>
        public static string GetLastMessage()
        {
            return _lastMessage ?? string.Empty;
        }

        /// <summary>
        /// The folder the log file is in.
        /// </summary>
        public static string GetLogPath()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                "Valmeria", "NXPowerLite for Exchange v7", "Logs");
        }

        private static void Write(string level, string msg)
        {
            _lastMessage = msg;
            string line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1,-5} {2}{3}", DateTime.Now, level, msg, Environment.NewLine);
            lock (_sync)
            {
                try
                {
                    string folder = GetLogPath();
                    Directory.CreateDirectory(folder);
                    File.AppendAllText(Path.Combine(folder, LogFileName), line);
                }
                catch (Exception)
                {
                    // Logging must never be the reason a caller fails.
                }
            }
        }
    }
}
