/*
 * Central log for the suite. Information and Error build a LogEventArgs whose message already ends
 * in a newline. Write prints it with a timestamp, type and event ID to standard error, then hands
 * it to any LogEvent subscribers on the calling thread. Error appends only the exception's own
 * message, without stack or inner exceptions.
 */
using System;

namespace HL7MSG
{
    /// <summary>
    /// The suite's log: every entry is written to the standard error stream and raised through
    /// LogEvent, so a window can show it too.
    /// </summary>
    public static class Logger
    {
        public enum LogType
        {
            Information,
            Error
        }

        public class LogEventArgs : EventArgs
        {
            public LogType Type { get; private set; }
            public string Message { get; private set; }
            public int EventId { get; private set; }

            public LogEventArgs(LogType type, string message, int eventId)
            {
                Type = type;
                Message = message;
                EventId = eventId;
            }
        }

        public delegate void LogEventHandler(LogEventArgs e);

        public static event LogEventHandler LogEvent;

        public static void Information(string message, int eventId)
        {
            Write(new LogEventArgs(LogType.Information, message + Environment.NewLine, eventId));
        }

        public static void Error(string message, Exception ex, int eventId)
        {
            Write(new LogEventArgs(LogType.Error, message + (ex != null ? ": " + ex.Message : "") + Environment.NewLine, eventId));
        }

        private static void Write(LogEventArgs e)
        {
            Console.Error.Write(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + e.Type + " (" + e.EventId + "): " + e.Message);
            // Copying the delegate first means a handler removed between the check and the call
            // cannot leave a null to invoke.
            LogEventHandler handler = LogEvent;
            if (handler != null)
                handler(e);
        }
    }
}
