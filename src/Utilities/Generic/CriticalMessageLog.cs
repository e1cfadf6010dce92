using System;
using System.IO;
using System.Threading;

namespace Lorsalia.Utilities.Generic
{
    /// <summary>
    /// Appends timestamped lines to the critical log file of a directory. It is the last resort of
    /// logging, so it never throws.
    /// </summary>
    public static class CriticalMessageLog
    {
        public const string LogFileName = "CriticalMessages.log";

        private static readonly object s_Lock = new object();
        private static string s_RegisteredDirectory;
        private static bool s_HandlerInstalled;

        /// <summary>
        /// Formats the message with its arguments (arguments that the format does not use are
        /// appended) and appends it to the log file in logDirectory, creating the directory if
        /// needed.
        /// </summary>
        public static void ProcessLog(string logDirectory, string format, params object[] args)
        {
            try
            {
                string text = args == null || args.Length == 0 ? format : DebuggingNoTranslate.FormatNoException(format, args);
                if (args != null && args.Length > 0 && text == format)
                {
                    text += " " + string.Join(" ", args);
                }
                string line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}/{2}] {3}{4}", DateTime.Now,
                    Environment.ProcessId, Thread.CurrentThread.ManagedThreadId, text, Environment.NewLine);
                lock (s_Lock)
                {
                    Directory.CreateDirectory(logDirectory);
                    using (var stream = new FileStream(Path.Combine(logDirectory, LogFileName), FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
                    using (var writer = new StreamWriter(stream))
                    {
                        writer.Write(line);
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Logs to the directory given to LogUnhandledException; does nothing before that.
        /// </summary>
        public static void ProcessLogRegistered(string format, params object[] args)
        {
            string directory = s_RegisteredDirectory;
            if (directory != null)
            {
                ProcessLog(directory, format, args);
            }
        }

        /// <summary>
        /// Logs every unhandled exception of the process to logDirectory, and remembers the
        /// directory for ProcessLogRegistered.
        /// </summary>
        public static void LogUnhandledException(string logDirectory)
        {
            lock (s_Lock)
            {
                s_RegisteredDirectory = logDirectory;
                if (!s_HandlerInstalled)
                {
                    AppDomain.CurrentDomain.UnhandledException += (sender, e) =>
                        ProcessLogRegistered("Unhandled exception (terminating: {0}): {1}", e.IsTerminating, e.ExceptionObject);
                    s_HandlerInstalled = true;
                }
            }
        }
    }
}
