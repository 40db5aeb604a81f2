using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Torlalor.UpdateManager.Errors;
using Torlalor.UpdateManager.PackageInformation;
using Torlalor.UpdateManager.Remoting;
using Torlalor.UpdateManager.UpdateModel;
using Torlalor.UpdateManager.UpdateProcess;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace UpdateManager.Tests
{
    /// <summary>
    /// Jobs run against the update server and installer service stand-ins.
    /// </summary>
    public class StandInTests
    {
        // An update is downloaded over HTTP into its local directory and checked.
        [Fact]
        public void HttpDownloadArrivesWholeAndValid()
        {
            using (new StandIns())
            {
                Update update = Catalog()[0];
                UpdateStatusEventArgs result = DownloaderTests.Download(update);
                Assert.True(result.Success);
                Assert.Equal(update.PrimaryFile.Size, new FileInfo(update.LocalDirectory + update.PrimaryFile.FileName).Length);

                // A file that fails ends the update's download: it is reported once and the next file is not fetched.
                Update broken = Catalog()[1];
                broken.Files.Insert(0, new FileInformation { FileName = "missing.sh", Location = "UpdateManager/Files/missing.sh", Size = 10 });
                List<UpdateStatusEventArgs> reports = new List<UpdateStatusEventArgs>();
                UpdateDownloader downloader = new UpdateDownloader(broken);
                downloader.Downloaded += (sender, e) => reports.Add(e);
                downloader.StartDownload(false);
                TestController.Poll(() => reports.Count > 0, "no Downloaded event");
                Thread.Sleep(1000);
                Assert.False(reports.Single().Success);
                Assert.False(File.Exists(broken.LocalDirectory + broken.Files[1].FileName));
            }
        }

        // A partial file is completed with a Range request; only the rest is fetched.
        [Fact]
        public void PartialDownloadIsResumed()
        {
            using (StandIns standIns = new StandIns())
            {
                Update update = Catalog()[0];
                byte[] whole = File.ReadAllBytes(Path.Combine(standIns.Www, update.PrimaryFile.Location));
                Directory.CreateDirectory(update.LocalDirectory);
                File.WriteAllBytes(update.LocalDirectory + update.PrimaryFile.FileName, whole.Take(100).ToArray());

                long fetched = 0;
                UpdateStatusEventArgs result = null;
                ManualResetEvent done = new ManualResetEvent(false);
                UpdateDownloader downloader = new UpdateDownloader(update);
                downloader.DownloadSizeCalculated += (sender, e) => fetched += e.DownloadSize;
                downloader.Downloaded += (sender, e) => { result = e; done.Set(); };
                downloader.StartDownload(false);

                Assert.True(done.WaitOne(TimeSpan.FromSeconds(20)));
                Assert.True(result.Success);
                // The first size event reports the 100 bytes already there; the rest are fetched.
                Assert.Equal(whole.Length, fetched);
                Assert.Equal(whole, File.ReadAllBytes(update.LocalDirectory + update.PrimaryFile.FileName));
            }
        }

        // Two queued updates are downloaded and installed in prerequisite order.
        [Fact]
        public void UpdatesInstallInPrerequisiteOrder()
        {
            using (new StandIns())
            {
                IList<Update> catalog = Catalog();
                List<UpdateStatusEventArgs> installed = new List<UpdateStatusEventArgs>();
                ManualResetEvent completed = new ManualResetEvent(false);
                UpdateProcessController controller = new UpdateProcessController();
                controller.UpdateInstalled += (sender, e) => installed.Add(e);
                controller.UpdateProcessCompleted += (sender, e) => completed.Set();

                // The dependent update is queued first; it must wait for its prerequisite.
                controller.StartUpdateProcess(new List<Update> { catalog[1], catalog[0] }, new List<Update>(), 1, null);

                Assert.True(completed.WaitOne(TimeSpan.FromSeconds(60)));
                Assert.Equal(new[] { catalog[0].Name, catalog[1].Name }, installed.Select(e => e.Update.Name));
                Assert.All(installed, e => Assert.True(e.Success));
                Assert.Equal("1.2.0.0", ProductController.GetInstalledProductVersion(catalog[1].ProductId));

                // A product locked by another updater is not installed, and that lock stands.
                Assert.True(ProductController.LockProduct(catalog[1].ProductId));
                ErrorException error = Assert.Throws<ErrorException>(() => new UpdateProcessInstaller(catalog[1]).InstallUpdate());
                Assert.Equal((int)UpdateManagerErrors.ProductAlreadyRunning, error.ErrorNumber);
                Assert.False(ProductController.LockProduct(catalog[1].ProductId));
            }
        }

        // A download failing its check while two others hold both connections to the server: its
        // record reaches the server and the other downloads go on (the record is sent outside the lock).
        [Fact]
        public void FailedDownloadIsRecordedWhileTheOthersGoOn()
        {
            using (StandIns standIns = new StandIns(2000))
            {
                IList<Update> catalog = Catalog();
                Update bad = new Update { UpdateId = "{BAD}", ProductId = catalog[0].ProductId, Name = "Bad", UpdateVersion = "1.3.0.0" };
                bad.Files.Add(new FileInformation { FileName = "setup.sh", Location = "UpdateManager/Files/Bad/setup.sh", Size = 800, MD5Hash = new string('0', 32) });
                Directory.CreateDirectory(Path.Combine(standIns.Www, "UpdateManager", "Files", "Bad"));
                File.WriteAllText(Path.Combine(standIns.Www, bad.PrimaryFile.Location), new string('#', 800));
                if (Directory.Exists(bad.LocalDirectory))
                {
                    Directory.Delete(bad.LocalDirectory, true);
                }

                // The bad update holds one connection while the two others ask for theirs: one waits
                // and takes the bad update's connection when its file is complete.
                TestController controller = new TestController();
                controller.Download(new UpdateDownloader(bad));
                TestController.Poll(() => controller.Count(UpdateProcessControllerEvent.DownloadSizeCalculated) > 0, "the bad update is not downloading");
                controller.Download(new UpdateDownloader(catalog[0]));
                controller.Download(new UpdateDownloader(catalog[1]));

                TestController.Poll(() => controller.Count(UpdateProcessControllerEvent.UpdateDownloaded) == 3, "the downloads did not go on");
                Assert.Equal(new[] { false, true, true }, controller.Args<UpdateStatusEventArgs>(UpdateProcessControllerEvent.UpdateDownloaded).Select(e => e.Success));
                string records = Path.Combine(standIns.Www, "UpdateManager", "InstallationLogs.txt");
                TestController.Poll(() => File.Exists(records) && File.ReadAllText(records).Contains("Result=DownloadFailed"), "no record of the failed download");
            }
        }

        /// <summary>
        /// The example catalog's two updates, through the program's query, with nothing downloaded yet.
        /// </summary>
        internal static IList<Update> Catalog()
        {
            QueryResults results = new UpdateQuery().QueryForUpdates();
            List<Update> updates = results.UpdatesRequiringDownload.Concat(results.UpdatesReadyToInstall).ToList();
            foreach (Update update in updates)
            {
                if (Directory.Exists(update.LocalDirectory))
                {
                    Directory.Delete(update.LocalDirectory, true);
                }
            }
            return updates.OrderBy(update => update.UpdateVersion).ToList();
        }
    }
}
