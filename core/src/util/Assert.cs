/*
 * Records assertion failures and forwarded log events as encrypted lines in a trace file, and
 * stops the application on a hard failure. init must run first because fail, debug and close all
 * use assertLogWriter directly. fail writes an ABORT entry, then either breaks into the debugger
 * or raises AssertEvent, closes the writer and shuts down WPF. debug, compiled only under DEBUG,
 * writes a FAIL entry and offers to launch a debugger. TraceLogWriter serializes writes and
 * closing through one lock, and decryptLog reads a file back one line at a time.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Windows;
using core.diagnostics;
using core.system;

namespace core.util
{
    public static class Assert
    {
        public static readonly string TRACE_FILE_PATH = Path.Combine(ProductInfo.commonAppDir, TRACE_LOG_FILENAME);
	    private const string TRACE_LOG_FILENAME = "assert.log";

	    public static readonly string OLD_FILE_PATH = Path.Combine(ProductInfo.commonAppDir, OLD_TRACE_LOG_FILENAME);
	    private const string OLD_TRACE_LOG_FILENAME = "oldAssert.log";

        private const LogLevel TRACE_LOG_LEVEL = LogLevel.Info;
        private const int FILENAME_LENGTH = 32;
        private const int METHOD_SIGNATURE_LENGTH = 32;

        /// <summary>
        /// Raised by fail only when no debugger is attached, with a null sender.
        /// </summary>
        public static event EventHandler<AssertEventArgs> AssertEvent;
        private static TraceLogWriter assertLogWriter;
        
        /// <summary>
        /// Each line is decrypted separately and appended with no separator; WriteEntry makes every
        /// message end with a newline before it is encrypted.
        /// </summary>
        public static string decryptLog(string logFilePath)
        {
            var stringBuilder = new StringBuilder();
            var fileStream = new FileStream(logFilePath, FileMode.Open);
            try
            {
                var streamReader = new StreamReader(fileStream, Encoding.Default, true, 4096);
                try
                {
                    string line;
                    while ((line = streamReader.ReadLine()) != null)
                    {
                        line = EncryptionUtil.DecryptString(line, Keys.TraceLogKey);
                        stringBuilder.Append(line);
                    }
                }
                finally
                {
                    streamReader?.Dispose();
                }
            }
            finally
            {
                fileStream?.Dispose();
            }
            return stringBuilder.ToString();
        }

        /// <summary>
        /// The flag is passed to TraceLogWriter, where it decides whether a log file is opened.
        /// </summary>
        public static void init(bool isTopmost)
        {

            assertLogWriter = new TraceLogWriter(isTopmost);
        }

        public static void close()
        {
            assertLogWriter.CloseWriter();
        }

        /// <summary>
        /// The dialog's default button is No, so this returns true only when the user picks Yes.
        /// </summary>
        private static bool showYesNoDialog(string messageCaption, string message, string ending)
        {
            return MessageBox.Show(message + Environment.NewLine + ending, messageCaption, MessageBoxButton.YesNo,
                MessageBoxImage.Error, MessageBoxResult.No) == MessageBoxResult.Yes;
        }

        // WPF is loaded only when this runs.
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void shutdownApplication()
        {
            // Invoke runs Shutdown on the dispatcher thread and waits for it; with no current
            // Application nothing happens.
            Application.Current?.Dispatcher.Invoke(new Action(Application.Current.Shutdown));
        }

        /// <summary>
        /// NoInlining keeps this method as its own stack frame, so StackTrace(1, true) skips
        /// exactly fail and starts at its caller.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void fail(string message = "", [CallerFilePath] string filePath = "",
            [CallerMemberName] string memberName = "", [CallerLineNumber] int lineNumber = 0)
        {
            var dataStringForLogFile = string.Concat(
                message,
                "StackTrace:",
                Environment.NewLine,
                new StackTrace(1, true).ToString(),
                Environment.NewLine);

            // The entry is written before the debugger or event handlers run, so it is on disk
            // even if they never return.
            assertLogWriter.WriteEntry(DateTime.Now, "ABORT", dataStringForLogFile, filePath, memberName, lineNumber);

            if (Debugger.IsAttached)
                Debugger.Break();
            else
                AssertEvent?.Invoke(null,
                    new AssertEventArgs(filePath, memberName, lineNumber, message, new StackTrace(1, true)));

            // The writer is flushed and closed before shutdown so the ABORT entry is not lost.
            close();

            shutdownApplication();
        }

        /// <summary>
        /// Calls fail if condition is false.
        /// </summary>
        /// <param name="condition"></param>
        /// <param name="conditionExpr">condition expression</param>
        /// <param name="filePath"></param>
        /// <param name="memberName"></param>
        /// <param name="lineNumber"></param>
        public static void assert([DoesNotReturnIf(false)] bool condition, string conditionExpr = "", [CallerFilePath] string filePath = "",
            [CallerMemberName] string memberName = "",
            [CallerLineNumber] int lineNumber = 0)
        {
            if (condition == false)
                fail(conditionExpr, filePath, memberName, lineNumber);
        }

        /// <summary>
        /// Arguments are formatted only on failure, and a bad format string throws FormatException
        /// there. fail gets caller information for this method, not for the code that called
        /// assert.
        /// </summary>
        public static void assert([DoesNotReturnIf(false)] bool condition, string format, params object[] args)
        {
            if (condition == false)
                fail(string.Format(format, args));
        }


        /// <summary>
        /// not debug.Assert, use for debug only.
        /// Record information to log if condition is false.
        /// Breaks into an attached debugger, otherwise pops a dialog
        /// and launches a debugger if Yes is pressed.
        /// </summary>
        /// <param name="condition"></param>
        /// <param name="conditionExpr">condition expression</param>
        /// <param name="filePath"></param>
        /// <param name="memberName"></param>
        /// <param name="lineNumber"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [Conditional("DEBUG")]
        public static void debug(bool condition, string conditionExpr = "", [CallerFilePath] string filePath = "",
            [CallerMemberName] string memberName = "",
            [CallerLineNumber] int lineNumber = 0)
        {
            // Because of Conditional("DEBUG"), calls to this method and the evaluation of their
            // arguments are dropped from builds without that symbol.
            if (condition)
                return;

            // Unix seconds are added after the stack trace, on top of the microsecond timestamp
            // that WriteEntry adds.
            var text = string.Concat(conditionExpr, Environment.NewLine, new StackTrace(1, true).ToString(), DateTimeOffset.UtcNow.ToUnixTimeSeconds());
            assertLogWriter.WriteEntry(DateTime.Now, "FAIL", text, filePath, memberName, lineNumber);

            if (Debugger.IsAttached)
            {
                Debugger.Break();
                return;
            }

            var caption = "Assertion Failed...";
            var message = string.Concat(
                string.Format("File: {0} {1}", Path.GetFileName(filePath), lineNumber), Environment.NewLine,
                " Condition Expression : ", conditionExpr, "Continue Execution?");
            const string ending = "\n\nYes  : continue application\nNo : shutdown application";

            // Yes launches and attaches a debugger.
            if (showYesNoDialog(caption, message, ending))
                Debugger.Launch();
        }

#region TraceLogWriter
        /// <summary>
        /// Owns the trace file's StreamWriter. The writer stays null when no file was requested, so
        /// entries are still formatted and encrypted but not written.
        /// </summary>
        private class TraceLogWriter
        {
            private readonly object lockobj;
	        private LogLevel logLevel;
            private StreamWriter streamWriter;

            public LogLevel Level
            {
                get { return logLevel; }
            }

            public TraceLogWriter(bool writeToLogFile)
            {
                lockobj = new object();

                // An existing log replaces oldAssert.log before a new one is opened, so one
                // earlier run is kept. Rotation errors are swallowed, and the new file is then
                // opened with overwrite.
                if (writeToLogFile)
                {
                    if (File.Exists(TRACE_FILE_PATH))
                    {
                        try
                        {
                            File.Delete(OLD_FILE_PATH);
                            File.Move(TRACE_FILE_PATH, OLD_FILE_PATH);
                        }
                        catch { }
                    }
                    logLevel = TRACE_LOG_LEVEL;
                    streamWriter = new StreamWriter(TRACE_FILE_PATH, false, Encoding.Default);
                    streamWriter.AutoFlush = false;
                    streamWriter.Flush();
                }

                // Subscribes even when no file was opened, so every forwarded log event reaches
                // WriteEntry.
                Logging.LoggingEvent += trace;
            }

            private void trace(object sender, LogEventArgs e)
            {
                // Only events whose level compares at or below Level are written; for a
                // file-backed writer that is Info.
                if (e.level <= assertLogWriter.Level)
                    WriteEntry(e.timestamp, e.level.ToString(), e.message, e.originFile, e.originMember, e.originLineNumber);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public void WriteEntry(DateTime entryTime, string logType, string fullMessage, string filePath,
                string memberName, int lineNumber)
            {
                var fileName = Path.GetFileName(filePath);
                // File and member names are cut to their first 32 characters, so a 40-character
                // file name keeps characters 0–31.
                if (32 < fileName.Length)
                    fileName = fileName.Substring(0, 32);

                if (32 < memberName.Length)
                    memberName = memberName.Substring(0, 32);

                if (!fullMessage.EndsWith(Environment.NewLine))
                    fullMessage += Environment.NewLine;

                logType += ":";

                try
                {
                    var timeSpan = entryTime - DateTime.UnixEpoch;
                    // DateTime ticks are 100 ns, so dividing by 10 gives microseconds since the
                    // Unix epoch; 1.5 s after the epoch is 15,000,000 ticks, which becomes
                    // 1,500,000. entryTime is used as given, without time-zone conversion.
                    var unixTimeStamp = timeSpan.Ticks / 10L;
                    var text = string.Format("{0} {1} {2} {3} {4} {5}", unixTimeStamp,
                        fileName,
                        memberName,
                        lineNumber,
                        logType, fullMessage);

                    // Each entry becomes one encrypted line, matching the line-by-line decryption
                    // in decryptLog.
                    text = EncryptionUtil.EncryptString(text, Keys.TraceLogKey);

                    var Target = this.lockobj;
                    var heldLock = false;
                    try
                    {
                        // The lock is shared with CloseWriter, so a close cannot dispose the
                        // writer during a write. The null check inside the lock covers a writer
                        // that is already closed.
                        Monitor.Enter(Target, ref heldLock);

                        if (streamWriter != null)
                        {
                            streamWriter.WriteLine(text);
                            // Flushing every entry keeps the file current even though AutoFlush is
                            // off.
                            streamWriter.Flush();
                        }
                    }
                    finally
                    {
                        if (heldLock)
                            Monitor.Exit(Target);
                    }
                }
                catch
                {
                    // Any exception from formatting, encryption or writing ends logging and shuts
                    // the application down.
                    if (Debugger.IsAttached)
                        Debugger.Break();

                    CloseWriter();

                    shutdownApplication();
                }
            }

            /// <summary>
            /// Idempotent: after the first call streamWriter is null, so later calls and writes do
            /// nothing.
            /// </summary>
            public void CloseWriter()
            {
                var Target = this.lockobj;
                var heldLock = false;
                try
                {
                    Monitor.Enter(Target, ref heldLock);
                    if (streamWriter != null)
                    {
                        streamWriter.Flush();
                        streamWriter.Close();
                        streamWriter.Dispose();
                        streamWriter = null;
                    }
                }
                finally
                {
                    if (heldLock)
                        Monitor.Exit(lockobj);
                }
            }
        }
#endregion
    }
}
