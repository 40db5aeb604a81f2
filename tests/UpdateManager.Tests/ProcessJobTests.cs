using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using Torlalor.UpdateManager;
using Torlalor.UpdateManager.Errors;
using Torlalor.UpdateManager.Remoting;
using Torlalor.UpdateManager.UpdateModel;
using Torlalor.UpdateManager.UpdateProcess;
using Torlalor.UpdateProcess.HelperDialogs;
using Xunit;
using E = Torlalor.UpdateManager.UpdateProcess.UpdateProcessControllerEvent;

namespace UpdateManager.Tests
{
    /// <summary>
    /// Jobs of the update process, each through the real controller, downloader and installer with the stand-ins.
    /// </summary>
    public class ProcessJobTests
    {
        // An update larger than the free disk space fails with DM_DRIVESPACE; a file name that
        // leaves the update's folder fails with DM_INVALID_PARAM and nothing is written outside it.
        [Fact]
        public void TooLittleDiskOrAFileNameLeavingTheFolderFailsTheDownload()
        {
            string source = Path.Combine(TestFiles.NewFolder(), "setup.sh");
            File.WriteAllText(source, "exit 0\n");

            Update huge = TestFiles.ShareUpdate(source, 1L << 50, null);
            Assert.Equal((int)DownloadManagerErrors.DM_DRIVESPACE, DownloaderTests.Download(huge).ErrorCode);
            Assert.False(Directory.Exists(huge.LocalDirectory));

            Update escaping = TestFiles.ShareUpdate(source, 7, null);
            escaping.Files[0].FileName = "../" + escaping.UpdateId + ".sh";
            Assert.Equal((int)DownloadManagerErrors.DM_INVALID_PARAM, DownloaderTests.Download(escaping).ErrorCode);
            Assert.False(File.Exists(Path.Combine(UpdateManagerConstants.DownloadDirectory, escaping.UpdateId + ".sh")));

            // A file where the update's subfolder must go: the folder can't be made and the download fails.
            Update blocked = TestFiles.ShareUpdate(source, 7, null);
            blocked.Files[0].FileName = "sub/setup.sh";
            Directory.CreateDirectory(blocked.LocalDirectory);
            File.WriteAllText(blocked.LocalDirectory + "sub", string.Empty);
            Assert.Equal((int)DownloadManagerErrors.DM_NOT_ENOUGH_RIGHT, DownloaderTests.Download(blocked).ErrorCode);
        }

        // A restart-required update is announced (UpdateInstallingRestartRequired) before it
        // installs. Its installer fails (exit 5), so the installer asks no restart question.
        [Fact]
        public void RestartRequiredUpdateIsAnnouncedBeforeItInstalls()
        {
            using (new StandIns())
            {
                Update update = ReadyToInstall(StandInTests.Catalog()[0], "exit 5\n");
                update.RestartRequired = true;
                TestController controller = new TestController();
                controller.StartUpdateProcess(new List<Update>(), new List<Update> { update }, 1, null);
                controller.WaitFor(E.UpdateProcessCompleted);

                IList<E> names = controller.Names();
                Assert.True(names.IndexOf(E.UpdateInstallingRestartRequired) >= 0 && names.IndexOf(E.UpdateInstallingRestartRequired) < names.IndexOf(E.UpdateInstalling));
                Assert.Same(update, controller.Args<UpdateEventArgs>(E.UpdateInstallingRestartRequired).Single().Update);
                Assert.False(controller.Args<UpdateStatusEventArgs>(E.UpdateInstalled).Single().Success);
                Assert.Equal(0, controller.Count(E.RestartRequired));
            }
        }

        // An updateSelf update of the update manager is handed to the installer service's
        // StartSelfUpdate (which waits for this process to end), and the program is asked to exit.
        [Fact]
        public void SelfUpdateIsHandedToTheInstallerServiceAndAsksToExit()
        {
            using (new StandIns())
            {
                Update update = ReadyToInstall(StandInTests.Catalog()[0], "exit 0\n");
                update.Product = ProductTypes.UpdateManager;
                update.Type = UpdateType.updateSelf;
                TestController controller = new TestController();
                controller.StartUpdateProcess(new List<Update>(), new List<Update> { update }, 1, null);
                controller.WaitFor(E.ExitRequired);

                Assert.True(controller.Args<ExitRequiredEventArgs>(E.ExitRequired).Single().ForceExit);
                Assert.Equal(new List<E> { E.UpdateInstalling, E.SelfUpdateInstalling, E.ExitRequired },
                    controller.Names().Where(n => n == E.UpdateInstalling || n == E.SelfUpdateInstalling || n == E.ExitRequired || n == E.UpdateInstalled).ToList());
                Assert.Equal(UpdateResult.Success, update.UpdateResult);
                controller.WaitFor(E.UpdateProcessCompleted);
            }
        }

        // With automatic installation, no lists are shown; the countdown dialog names the
        // running product, closes once it has ended, and the updates are downloaded and installed.
        [Fact]
        public void AutomaticInstallationWaitsForTheRunningProductThenInstalls()
        {
            WithCountdown((controller, catalog, product, dialog, ui) =>
            {
                string text = (string)dialog.Invoke(new Func<string>(() => string.Join(" ", dialog.Controls.Cast<Control>().Select(c => c.Text))));
                Assert.Contains("Example Product", text);
                Assert.Equal(0, controller.Count(E.UpdateInstalling));

                TestController.Stop(product);
                Assert.True(ui.Join(TimeSpan.FromSeconds(10)), "the dialog did not close");
                controller.WaitFor(E.UpdateProcessCompleted);

                Assert.Equal(new[] { catalog[0], catalog[1] }, controller.Args<UpdateStatusEventArgs>(E.UpdateInstalled).Select(e => e.Update));
                Assert.All(controller.Args<UpdateStatusEventArgs>(E.UpdateInstalled), e => Assert.True(e.Success));
                Assert.Equal(0, controller.Count(E.DownloadListPopulated) + controller.Count(E.InstallListPopulated) + controller.Count(E.UpdateProcessStarted));
            });
        }

        // Postpone in the countdown installs nothing, leaves the product running and completes the
        // process (Finished), so the program ends.
        [Fact]
        public void PostponedAutomaticInstallationInstallsNothingAndFinishes()
        {
            WithCountdown((controller, catalog, product, dialog, ui) =>
            {
                dialog.Invoke(new Action(() => dialog.Controls.OfType<Button>().Single().PerformClick()));
                controller.WaitFor(E.Finished);

                Assert.True(ui.Join(TimeSpan.FromSeconds(10)), "the dialog did not close");
                Assert.Equal(0, controller.Count(E.UpdateDownloading) + controller.Count(E.UpdateInstalling));
                Assert.False(product.HasExited);
            });
        }

        // Without automatic installation an install failure makes the next update be skipped; the
        // query at the end does not queue the skipped update again, so the process completes failed.
        [Fact]
        public void UpdateSkippedAfterAFailedInstallIsNotQueuedAgain()
        {
            using (StandIns standIns = new StandIns())
            {
                Update skipped = StandInTests.Catalog()[0];
                string catalogFile = Path.Combine(standIns.Www, UpdateQuery.CatalogUrl);
                XDocument document = XDocument.Load(catalogFile);
                document.Root.Elements("Update").Last().Remove();
                document.Save(catalogFile);
                Directory.CreateDirectory(skipped.LocalDirectory);
                File.Copy(Path.Combine(standIns.Www, skipped.PrimaryFile.Location), skipped.LocalDirectory + skipped.PrimaryFile.FileName);
                Update failing = ReadyToInstall(TestFiles.ShareUpdate("setup.sh", 7, null), "exit 1\n");
                failing.ProductId = "{00000000-0000-0000-0000-000000000000}";

                TestController controller = new TestController();
                controller.StartUpdateProcess(new List<Update>(), new List<Update> { failing, skipped }, 1, new UpdateQuery());
                controller.WaitFor(E.UpdateProcessCompleted);

                UpdateStatusEventArgs installed = controller.Args<UpdateStatusEventArgs>(E.UpdateInstalled).Single();
                Assert.True(installed.Update == failing && !installed.Success);
                Assert.Equal(1, controller.Count(E.InstallListPopulated));
                Assert.Equal(0, controller.Count(E.ErrorOccurred));
                Assert.True(controller.Args<UpdateProcessCompletedEventArgs>(E.UpdateProcessCompleted).Single().AnyFailed);
                Assert.Equal("1.0.0.0", ProductController.GetInstalledProductVersion(skipped.ProductId));
            }
        }

        // An update added to the catalog while the process runs is found by the query, downloaded
        // and installed; the installed ones are not offered again, so the process completes.
        [Fact]
        public void UpdateAddedToTheCatalogDuringTheProcessIsInstalled()
        {
            using (StandIns standIns = new StandIns())
            {
                IList<Update> catalog = StandInTests.Catalog();
                TestController controller = new TestController();
                controller.UpdateInstalled += (sender, e) =>
                {
                    if (e.Update.Equals(catalog[0]))
                    {
                        AddToCatalog(standIns.Www, Guid.NewGuid().ToString("B"), "1.3.0.0");
                    }
                };
                controller.StartUpdateProcess(new List<Update>(catalog), new List<Update>(), 1, new UpdateQuery());
                controller.WaitFor(E.UpdateProcessCompleted);

                Assert.Equal(new[] { "1.1.0.0", "1.2.0.0", "1.3.0.0" }, controller.Args<UpdateStatusEventArgs>(E.UpdateInstalled).Select(e => e.Update.UpdateVersion));
                Assert.All(controller.Args<UpdateStatusEventArgs>(E.UpdateInstalled), e => Assert.True(e.Success));
                Assert.False(controller.Args<UpdateProcessCompletedEventArgs>(E.UpdateProcessCompleted).Single().AnyFailed);
                Assert.Equal("1.3.0.0", ProductController.GetInstalledProductVersion(catalog[0].ProductId));
            }
        }

        // With the server gone, the running download fails with the connection error, the
        // queued one is failed once with it, the error is reported once and the process ends.
        [Fact]
        public void LostConnectionFailsTheDownloadsOnceWithOneError()
        {
            using (StandIns standIns = new StandIns())
            {
                IList<Update> catalog = StandInTests.Catalog();
                standIns.StopUpdateServer();
                TestController controller = new TestController();
                controller.StartUpdateProcess(new List<Update>(catalog), new List<Update>(), 1, null);
                controller.WaitFor(E.UpdateProcessCompleted);

                IList<UpdateStatusEventArgs> downloaded = controller.Args<UpdateStatusEventArgs>(E.UpdateDownloaded);
                Assert.Equal(new[] { catalog[1], catalog[0] }, downloaded.Select(e => e.Update));
                Assert.All(downloaded, e => Assert.Equal((int)UpdateManagerErrors.WebErrorExceptionThrown, e.ErrorCode));
                Assert.Equal((int)UpdateManagerErrors.WebErrorExceptionThrown, controller.Args<ErrorOccurredEventArgs>(E.ErrorOccurred).Single().Error.ErrorNumber);
                Assert.True(controller.Args<UpdateProcessCompletedEventArgs>(E.UpdateProcessCompleted).Single().AnyFailed);
                Assert.Equal(0, controller.Count(E.UpdateInstalling));
            }
        }

        /// <summary>
        /// With the stand-ins, the example product running and automatic installation on, starts the
        /// process on a thread of its own and hands its countdown dialog to the check.
        /// </summary>
        private static void WithCountdown(Action<TestController, IList<Update>, Process, AutomaticallyInstallUpdatesMsg, Thread> check)
        {
            using (new StandIns())
            {
                IList<Update> catalog = StandInTests.Catalog();
                Process product = TestController.StartFakeProduct();
                StandIns.SetSetting("AutomaticallyInstallUpdates", "true");
                try
                {
                    TestController controller = new TestController();
                    Thread ui = new Thread(() => controller.StartUpdateProcess(new List<Update>(catalog), new List<Update>(), 1, null));
                    ui.SetApartmentState(ApartmentState.STA);
                    ui.IsBackground = true;
                    ui.Start();

                    AutomaticallyInstallUpdatesMsg dialog = null;
                    TestController.Poll(() => (dialog = Application.OpenForms.OfType<AutomaticallyInstallUpdatesMsg>().FirstOrDefault()) != null && dialog.IsHandleCreated, "no countdown dialog");
                    check(controller, catalog, product, dialog, ui);
                }
                finally
                {
                    StandIns.SetSetting("AutomaticallyInstallUpdates", "false");
                    TestController.Stop(product);
                }
            }
        }

        /// <summary>Puts the update's installer (the given script) in its folder, as if downloaded.</summary>
        private static Update ReadyToInstall(Update update, string script)
        {
            Directory.CreateDirectory(update.LocalDirectory);
            File.WriteAllText(update.LocalDirectory + update.PrimaryFile.FileName, script);
            return update;
        }

        /// <summary>Adds to the catalog copy an update of the example product with its own installer.</summary>
        private static void AddToCatalog(string www, string updateId, string version)
        {
            string location = "UpdateManager/Files/" + updateId + "/setup.sh";
            string installer = Path.Combine(www, location);
            Directory.CreateDirectory(Path.GetDirectoryName(installer));
            File.WriteAllText(installer, "echo installed\nexit 0\n");

            string catalogFile = Path.Combine(www, UpdateQuery.CatalogUrl);
            XDocument document = XDocument.Load(catalogFile);
            XElement update = new XElement(document.Root.Elements("Update").First());
            update.SetElementValue("UpdateId", updateId);
            update.SetElementValue("Name", "Example Product " + version);
            update.SetElementValue("UpdateVersion", version);
            XElement file = update.Element("Files").Element("FileInformation");
            file.SetElementValue("Location", location);
            file.SetElementValue("Size", new FileInfo(installer).Length);
            file.SetElementValue("SHA2Hash", Torlalor.UpdateManager.ServicesCommon.SHA2Generator.DefaultInstance.GenerateSHA2Hash(installer));
            document.Root.Add(update);
            document.Save(catalogFile);
        }
    }
}
