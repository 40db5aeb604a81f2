using System;
using System.IO;

namespace Torlalor.UpdateManager.Utilities
{
    /// <summary>
    /// The program's data folder (log, installation history, window location), under the user's
    /// local application data.
    /// </summary>
    internal static class DataFolder
    {
        /// <summary>
        /// Returns the full path of the given file in the data folder, creating the folder when missing.
        /// </summary>
        public static string GetPath(string fileName)
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Torlalor", "UpdateManager");
            Directory.CreateDirectory(folder);
            return Path.Combine(folder, fileName);
        }
    }
}
