using System;
using System.Diagnostics;

namespace Torritix.Services.SupportAssist.SupportAssistDownloadManager
{
    /// <summary>
    /// Logging Utility
    /// </summary>
    public sealed class ApplicationEventLogger
    {
        /// <summary>
        /// Source of Event Log
        /// </summary>
        private const string EventLogSource = "SupportAssistAgent";

        /// <summary>
        /// Adds Informative entry to event log.
        /// </summary>
        /// <param name="message">Message to log.</param>
        public static void LogInfo(string message)
        {
            // Opens a fresh event log handle per call so nothing is held between writes; the
            // source name must already be registered or the write fails.
            using (EventLog eventLog = new EventLog() { Source = ApplicationEventLogger.EventLogSource })
            {
                eventLog.WriteEntry(message);
            }
        }

        /// <summary>
        /// Method to log Error for events.
        /// </summary>
        /// <param name="message">Messages to be logged.</param>
        /// <param name="ex">Excecption to be logged</param>
        public static void LogError(string message, Exception ex)
        {
            using (EventLog eventLog = new EventLog() { Source = ApplicationEventLogger.EventLogSource })
            {
                // Only the exception message is recorded, not its stack or inner exceptions, and
                // no space separates it from the caller's text.
                eventLog.WriteEntry(message + "with exception as : " + ex.Message, EventLogEntryType.Error);
            }
        }
    }
}
