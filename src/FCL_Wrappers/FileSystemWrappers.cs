/*
 * Exposes FileInfo, DirectoryInfo and DriveInfo through IFileInfo, IDirectoryInfo and IDriveInfo.
 * Each wrapper builds its System.IO object once in its constructor and forwards every member to
 * it.
 */
using System;
using System.IO;

namespace Torlalor.UpdateManager.FCL_Wrappers
{
    /// <summary>Information about a file.</summary>
    public interface IFileInfo
    {
        bool Exists { get; }
        long Length { get; }
        string FullName { get; }
        string DirectoryName { get; }
        DateTime CreationTime { get; }
        DateTime LastWriteTime { get; }
    }

    /// <summary>Information about a directory.</summary>
    public interface IDirectoryInfo
    {
        bool Exists { get; }
        string FullName { get; }
        void Create();
    }

    /// <summary>Information about a drive.</summary>
    public interface IDriveInfo
    {
        long AvailableFreeSpace { get; }
    }

    /// <summary><see cref="IFileInfo"/> over <see cref="FileInfo"/>.</summary>
    public class FileInfoWrapper : IFileInfo
    {
        private readonly FileInfo _fileInfo;

        public FileInfoWrapper(string fileName)
        {
            // The wrapper offers no Refresh, so properties give what FileInfo has cached. Build a
            // new wrapper to see later changes to the file.
            _fileInfo = new FileInfo(fileName);
        }

        public bool Exists { get { return _fileInfo.Exists; } }
        /// <summary>
        /// FileInfo.Length throws FileNotFoundException when the file does not exist, so check
        /// Exists first.
        /// </summary>
        public long Length { get { return _fileInfo.Length; } }
        public string FullName { get { return _fileInfo.FullName; } }
        public string DirectoryName { get { return _fileInfo.DirectoryName; } }
        public DateTime CreationTime { get { return _fileInfo.CreationTime; } }
        public DateTime LastWriteTime { get { return _fileInfo.LastWriteTime; } }
    }

    /// <summary><see cref="IDirectoryInfo"/> over <see cref="DirectoryInfo"/>.</summary>
    public class DirectoryInfoWrapper : IDirectoryInfo
    {
        private readonly DirectoryInfo _directoryInfo;

        public DirectoryInfoWrapper(string path)
        {
            _directoryInfo = new DirectoryInfo(path);
        }

        public bool Exists { get { return _directoryInfo.Exists; } }
        public string FullName { get { return _directoryInfo.FullName; } }

        public void Create()
        {
            // Creating a directory that already exists does nothing; missing parent directories
            // are created too.
            _directoryInfo.Create();
        }
    }

    /// <summary><see cref="IDriveInfo"/> over <see cref="DriveInfo"/> of the drive holding a path.</summary>
    public class DriveInfoWrapper : IDriveInfo
    {
        private readonly DriveInfo _driveInfo;

        public DriveInfoWrapper(string path)
        {
            // The path is made absolute before its root is taken. For example, "updates\a.msi"
            // with C:\app as current directory gives "C:\", so a relative path depends on the
            // current directory.
            _driveInfo = new DriveInfo(Path.GetPathRoot(Path.GetFullPath(path)));
        }

        /// <summary>
        /// Counts the space available to the current user, which can be less than the drive's total
        /// free space when quotas apply.
        /// </summary>
        public long AvailableFreeSpace { get { return _driveInfo.AvailableFreeSpace; } }
    }
}
