/*
 * Provides a process-wide logging event. Callers report error, info or debug messages tagged with
 * their source file, member and line, and every subscribed handler receives them as LogEventArgs.
 * Subscribing and unsubscribing are lock-free. Raising reads the handler field once, so a
 * concurrent add or remove affects only later messages. Nothing is stored, and with no subscribers
 * a message is dropped.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Diagnostics;

namespace core.diagnostics
{
    public class LogEventArgs : EventArgs
    {
        public LogTag tag;
        public LogLevel level;
        public string originFile;
        public string originMember;
        public int originLineNumber;
        public string message;

        /// <summary>
        /// The timestamp is set when the args object is created, which happens inside the logging
        /// call, so it marks when the message was raised, in UTC.
        /// </summary>
        public DateTime timestamp { get; private set; } = DateTime.UtcNow;
    }

    public static class Logging
    {
        /// <summary>
        /// Backing delegate for LoggingEvent; it is replaced as a whole and never changed in place.
        /// </summary>
        private static EventHandler<LogEventArgs> LoggingEventHandler;

        public static event EventHandler<LogEventArgs> LoggingEvent
        {
            add
            {
                EventHandler<LogEventArgs> prevHandler;
                EventHandler<LogEventArgs> currHandler = LoggingEventHandler;
                // This is an optimistic retry: the new combined delegate is published only if the
                // field still holds the value read. If another thread changed the field meanwhile,
                // CompareExchange returns that newer value and the loop retries with it.
                do
                {
                    prevHandler = currHandler;
                    EventHandler<LogEventArgs> newHandler = (EventHandler<LogEventArgs>)Delegate.Combine(prevHandler, value);
                    currHandler = System.Threading.Interlocked.CompareExchange<EventHandler<LogEventArgs>>(ref LoggingEventHandler, newHandler, prevHandler);
                } while (currHandler != prevHandler);
            }
            remove
            {
                EventHandler<LogEventArgs> prevHandler;
                EventHandler<LogEventArgs> currHandler = LoggingEventHandler;
                do
                {
                    prevHandler = currHandler;
                    // Removing a handler that is not subscribed leaves the delegate unchanged, so
                    // the exchange succeeds with no effect.
                    EventHandler<LogEventArgs> newHandler = (EventHandler<LogEventArgs>)Delegate.Remove(prevHandler, value);
                    currHandler = System.Threading.Interlocked.CompareExchange<EventHandler<LogEventArgs>>(ref LoggingEventHandler, newHandler, prevHandler);
                } while (currHandler != prevHandler);
            }
        }

        public static void error(object sender, LogTag tag, string message = "", [CallerFilePath]  string filePath = "", [CallerMemberName] string memberName = "", [CallerLineNumber] int lineNumber = 0)
        {
            // The compiler fills filePath, memberName and lineNumber at the call site, and only
            // the file-name part of the path is kept.
            LoggingEventHandler?.Invoke(sender, new LogEventArgs
            {
                tag = tag,
                level = LogLevel.Error,
                originFile = Path.GetFileName(filePath),
                originMember = memberName,
                originLineNumber = lineNumber,
                message = message
            });
        }

        public static void info(object sender, LogTag tag = LogTag.General, string message = "", [CallerFilePath]  string filePath = "", [CallerMemberName] string memberName = "", [CallerLineNumber] int lineNumber = 0)
        {
            LoggingEventHandler?.Invoke(sender, new LogEventArgs
            {
                tag = tag,
                level = LogLevel.Info,
                originFile = Path.GetFileName(filePath),
                originMember = memberName,
                originLineNumber = lineNumber,
                message = message
            });
        }

        /// <summary>
        /// In builds without DEBUG defined, calls to this method, including evaluation of their
        /// arguments, are removed at compile time.
        /// </summary>
        [Conditional("DEBUG")]
        public static void debug(object sender, LogTag tag = LogTag.Debug1, string message = "", [CallerFilePath]  string filePath = "", [CallerMemberName] string memberName = "", [CallerLineNumber] int lineNumber = 0)
        {
            LoggingEventHandler?.Invoke(sender, new LogEventArgs
            {
                tag = tag,
                level = LogLevel.Debug,
                originFile = Path.GetFileName(filePath),
                originMember = memberName,
                originLineNumber = lineNumber,
                message = message
            });
        }
    }
}
