using System;
using System.Globalization;
using System.IO;

namespace Torlalor.UpdateManager.Utilities
{
    /// <summary>
    /// Writes messages to the program's log.
    /// </summary>
    public interface ILogger
    {
        /// <summary>
        /// Logs a message, followed by any further texts; never throws.
        /// </summary>
        void TryLog(object sender, string message, params string[] more);

        /// <summary>
        /// Logs an exception; never throws.
        /// </summary>
        void TryLog(object sender, Exception e);
    }

    /// <summary>
    /// Appends timestamped lines to the log file in the program's data folder.
    /// </summary>
    public class Logger : ILogger
    {
        private static readonly object s_fileLock = new object();

        static Logger()
        {
            DefaultInstance = new Logger();
        }

        /// <summary>
        /// The logger the program uses.
        /// </summary>
        public static ILogger DefaultInstance { get; private set; }

        /// <summary>
        /// Logs a message, followed by any further texts; never throws.
        /// </summary>
        public void TryLog(object sender, string message, params string[] more)
        {
            string text = message;
            if (more != null && more.Length > 0)
            {
                text += " " + string.Join(" ", more);
            }
            Write(sender, text);
        }

        /// <summary>
        /// Logs an exception; never throws.
        /// </summary>
        public void TryLog(object sender, Exception e)
        {
            Write(sender, e == null ? "(null exception)" : e.ToString());
        }

        private static void Write(object sender, string text)
        {
            try
            {
                string line = string.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}: {3}{4}",
                    DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId,
                    sender == null ? "-" : sender.GetType().Name, text, Environment.NewLine);
                lock (s_fileLock)
                {
                    File.AppendAllText(DataFolder.GetPath("UpdateManager.log"), line);
                }
            }
            catch (Exception)
            {
                // Logging must never break the caller.
            }
        }
    }

    /// <summary>
    /// Formats the texts that are written to the log.
    /// </summary>
    public static class LogMessages
    {
        /// <summary>
        /// Returns the log text for the given message.
        /// </summary>
        public static string GetLogMessage(string message)
        {
            return message ?? string.Empty;
        }
    }
}
