using System;

namespace Torlalor.UpdateManager.PackageInformation
{
    /// <summary>
    /// A file of an update: where it comes from, where it goes, and how to check it.
    /// </summary>
    [Serializable]
    public class FileInformation
    {
        /// <summary>Path relative to the update's local directory; may hold folders.</summary>
        public string FileName { get; set; }

        /// <summary>URL (absolute or relative to the update server) or a network share path.</summary>
        public string Location { get; set; }

        public long Size { get; set; }

        /// <summary>Lower-case hex hashes; null when absent.</summary>
        public string MD5Hash { get; set; }

        public string SHA1Hash { get; set; }

        public string SHA2Hash { get; set; }
    }
}
