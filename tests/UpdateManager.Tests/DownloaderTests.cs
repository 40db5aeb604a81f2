/*
 * Checks that an update on a share, played by a local temporary folder, is copied and checked by
 * its hash and size, and that a partial copy is completed. The Download helper turns the
 * downloader's event into a blocking call with a time limit. TestFiles builds the folders and the
 * one-file share updates that these tests and others reuse.
 */
using System;
using System.IO;
using System.Threading;
using Torlalor.UpdateManager.Errors;
using Torlalor.UpdateManager.PackageInformation;
using Torlalor.UpdateManager.UpdateModel;
using Torlalor.UpdateManager.UpdateProcess;
using Xunit;

namespace UpdateManager.Tests
{
    public class DownloaderTests
    {
        // An update on a network share (a local folder stands for it) is copied and checked.
        [Fact]
        public void NetworkShareDownloadIsCopiedAndValidated()
        {
            string share = TestFiles.NewFolder();
            string source = Path.Combine(share, "setup.sh");
            File.WriteAllText(source, "echo installed\n");
            // The real hash of the file lets the good update pass, while the 64-character hash
            // below differs from it and must fail.
            string sha2 = Torlalor.UpdateManager.ServicesCommon.SHA2Generator.DefaultInstance.GenerateSHA2Hash(source);

            Update good = TestFiles.ShareUpdate(source, new FileInfo(source).Length, sha2);
            UpdateStatusEventArgs result = Download(good);
            Assert.True(result.Success);
            Assert.Equal(File.ReadAllText(source), File.ReadAllText(good.LocalDirectory + "setup.sh"));

            Update badHash = TestFiles.ShareUpdate(source, new FileInfo(source).Length, new string('0', 64));
            result = Download(badHash);
            Assert.False(result.Success);
            Assert.Equal((int)DownloadManagerErrors.DM_INTEGRITY, result.ErrorCode);
            // A copy that fails its hash check leaves no file behind in the update's folder.
            Assert.False(File.Exists(badHash.LocalDirectory + "setup.sh"));

            Update badSize = TestFiles.ShareUpdate(source, new FileInfo(source).Length + 1, sha2);
            result = Download(badSize);
            Assert.Equal((int)DownloadManagerErrors.DM_INVALIDDATASIZE, result.ErrorCode);

            // A partial copy, newer than the file on the share, is completed from where it stopped.
            File.SetLastWriteTime(source, DateTime.Now.AddHours(-1));
            Update partial = TestFiles.ShareUpdate(source, new FileInfo(source).Length, sha2);
            Directory.CreateDirectory(partial.LocalDirectory);
            // "echo " is the first 5 of the 15 bytes of "echo installed\n", so the download passes
            // its checks only if the remaining 10 bytes are appended.
            File.WriteAllText(partial.LocalDirectory + "setup.sh", "echo ");
            Assert.True(Download(partial).Success);
        }

        /// <summary>
        /// Returns the arguments of the first Downloaded event. If no event arrives within 20
        /// seconds, the test fails instead of hanging.
        /// </summary>
        internal static UpdateStatusEventArgs Download(Update update)
        {
            UpdateStatusEventArgs result = null;
            ManualResetEvent done = new ManualResetEvent(false);
            UpdateDownloader downloader = new UpdateDownloader(update);
            // Later events still set the signal, but only the first result is kept.
            downloader.Downloaded += (sender, e) => { if (result == null) { result = e; } done.Set(); };
            downloader.StartDownload(false);
            Assert.True(done.WaitOne(TimeSpan.FromSeconds(20)), "no Downloaded event");
            return result;
        }
    }

    internal static class TestFiles
    {
        internal static string NewFolder()
        {
            // The "N" format gives 32 hex digits without hyphens, so each call gets its own empty
            // folder under um-tests.
            string folder = Path.Combine(Path.GetTempPath(), "um-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// Each call draws a new UpdateId, and the size and hash are taken as given, so callers can
        /// make them wrong on purpose.
        /// </summary>
        internal static Update ShareUpdate(string location, long size, string sha2)
        {
            Update update = new Update { UpdateId = Guid.NewGuid().ToString(), Name = "Share update", UpdateVersion = "1.0.0.0", IsOnNetworkDrive = true };
            update.Files.Add(new FileInformation { FileName = Path.GetFileName(location), Location = location, Size = size, SHA2Hash = sha2 });
            return update;
        }
    }
}
