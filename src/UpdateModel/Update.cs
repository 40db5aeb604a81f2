using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Torlalor.UpdateManager.PackageInformation;

namespace Torlalor.UpdateManager.UpdateModel
{
    /// <summary>
    /// An update of a product: its files, prerequisites and installation state. Updates are the
    /// same when their <see cref="UpdateId"/> is.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(ExecutableUpdate))]
    public class Update
    {
        /// <summary>
        /// The download folder of the program that created this update; kept when the update is
        /// handed to the installer service, which has settings of its own.
        /// </summary>
        private readonly string _downloadDirectory = UpdateManagerConstants.DownloadDirectory;

        public Update()
        {
            Files = new List<FileInformation>();
            PrerequisitesId = new List<string>();
            Prerequisites = new List<Update>();
        }

        public string UpdateId { get; set; }

        public string ProductId { get; set; }

        public string Name { get; set; }

        public string UpdateVersion { get; set; }

        public ProductTypes Product { get; set; }

        public UpdateType Type { get; set; }

        public bool RestartRequired { get; set; }

        public bool IsOnNetworkDrive { get; set; }

        public List<FileInformation> Files { get; set; }

        /// <summary>
        /// Ids of the updates that must be installed before this one.
        /// </summary>
        public List<string> PrerequisitesId { get; set; }

        /// <summary>
        /// The updates named by <see cref="PrerequisitesId"/>, resolved by the update query.
        /// </summary>
        [XmlIgnore]
        public List<Update> Prerequisites { get; set; }

        [XmlIgnore]
        public UpdateResult UpdateResult { get; set; }

        [XmlIgnore]
        public string VersionToBeInstalled { get; set; }

        [XmlIgnore]
        public DateTime? InstallationStarted { get; private set; }

        [XmlIgnore]
        public DateTime? InstallationFinished { get; private set; }

        /// <summary>
        /// The installer: the first file.
        /// </summary>
        public FileInformation PrimaryFile
        {
            get { return Files.Count > 0 ? Files[0] : null; }
        }

        /// <summary>
        /// The sum of the sizes of all files.
        /// </summary>
        public long Size
        {
            get { return Files.Sum(file => file.Size); }
        }

        /// <summary>
        /// The folder the files are downloaded to, ending with a directory separator.
        /// </summary>
        public string LocalDirectory
        {
            get { return Path.Combine(_downloadDirectory, UpdateId ?? string.Empty) + Path.DirectorySeparatorChar; }
        }

        /// <summary>
        /// Records that the installation has started.
        /// </summary>
        public void OnInstalling()
        {
            InstallationStarted = DateTime.Now;
        }

        /// <summary>
        /// Records that the installation has finished.
        /// </summary>
        public void OnInstalled()
        {
            InstallationFinished = DateTime.Now;
        }

        public override bool Equals(object obj)
        {
            Update other = obj as Update;
            return other != null && string.Equals(UpdateId, other.UpdateId, StringComparison.OrdinalIgnoreCase);
        }

        public override int GetHashCode()
        {
            return UpdateId == null ? 0 : UpdateId.ToUpperInvariant().GetHashCode();
        }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// An update whose installer is an executable that returns a code.
    /// </summary>
    [Serializable]
    public class ExecutableUpdate : Update
    {
        [XmlIgnore]
        public int ReturnCode { get; set; }
    }
}
