using System;
using System.Globalization;
using System.IO;
using System.Text;
using Torlalor.UpdateManager.UpdateModel;

namespace Torlalor.UpdateManager.Utilities
{
    /// <summary>
    /// Writes the installation history CSV in the program's data folder.
    /// </summary>
    public class CsvWriter
    {
        private static readonly object s_fileLock = new object();

        /// <summary>
        /// Appends one row (time, product, update, version, result, auto/manual) for the given
        /// update; the header is written when the file is new.
        /// </summary>
        /// <param name="update">The installed update.</param>
        /// <param name="productName">The name of the update's product.</param>
        /// <param name="autoInstall">Whether the update was installed automatically.</param>
        /// <param name="reserved">Not used by the history file.</param>
        public void WriteInstallationHistory(Update update, string productName, bool autoInstall, bool reserved)
        {
            string path = DataFolder.GetPath("InstallationHistory.csv");
            StringBuilder text = new StringBuilder();
            lock (s_fileLock)
            {
                if (!File.Exists(path))
                {
                    text.AppendLine("Time,Product,Update,Version,Result,Installation");
                }
                text.AppendLine(string.Join(",", new string[] {
                    Escape((update.InstallationFinished ?? DateTime.Now).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)),
                    Escape(productName), Escape(update.Name), Escape(update.UpdateVersion),
                    Escape(update.UpdateResult.ToString()), autoInstall ? "Automatic" : "Manual" }));
                File.AppendAllText(path, text.ToString());
            }
        }

        private static string Escape(string value)
        {
            value = value ?? string.Empty;
            if (value.IndexOfAny(new char[] { ',', '"', '\n', '\r' }) < 0)
            {
                return value;
            }
            return "\"" + value.Replace("\"", "\"\"") + "\"";
        }
    }
}
