using System;
using System.Diagnostics;

namespace SharedCS
{
    /// <summary>
    /// Writes to the Windows event log (Application) under the source the installer registers and
    /// the service checks at start. Nothing is written while the source is not registered.
    /// </summary>
    public static class NXEventLogger
    {
        public const string Source = "NXPowerLite for Microsoft Exchange";
        private const int StopFatalEventId = 2000;
        private const int DetectFatalEventId = 2001;

        /// <summary>
        /// An information entry: 1000 service started, 1001 service stopped.
        /// </summary>
        public static void LogInfo(long eventId)
        {
            string msg = 1000L == eventId ? "Service started." : 1001L == eventId ? "Service stopped." : "Event " + eventId;
            Write(msg, EventLogEntryType.Information, (int)eventId);
        }

        /// <summary>
        /// A fatal error that stops the service or the run.
        /// </summary>
        public static void LogStopFatal(string msg)
        {
            Write(msg, EventLogEntryType.Error, StopFatalEventId);
        }

        /// <summary>
        /// A fatal error detected while working on an item.
        /// </summary>
        public static void LogDetectFatal(string msg)
        {
            Write(msg, EventLogEntryType.Error, DetectFatalEventId);
        }

        private static void Write(string msg, EventLogEntryType type, int eventId)
        {
            try
            {
                // Writing with an unregistered source would register it, which is the installer's job.
                if (EventLog.SourceExists(Source))
                {
                    EventLog.WriteEntry(Source, msg, type, eventId);
                }
            }
            catch (Exception ex)
            {
                NXLogger.LogError("Could not write to the event log: " + ex.Message);
            }
        }
    }
}
