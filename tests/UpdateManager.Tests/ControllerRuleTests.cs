/*
 * Tests UpdateProcessController's rules for install order, failed prerequisites, lost connections,
 * download rates, cancel, pause and the countdown dialog. They do this through TestController, a
 * subclass that records every event it raises and exposes the protected queues and handlers. Each
 * test fills the controller's queues directly, or calls a handler as a downloader would, then
 * reads the recorded events back by name with Args, Count and WaitFor. Tests that touch files,
 * downloads or installed versions run inside a StandIns scope and take their updates from
 * StandInTests.Catalog. The others build bare updates with NewUpdate.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Torlalor.UpdateManager.Errors;
using Torlalor.UpdateManager.Localization;
using Torlalor.UpdateManager.Remoting;
using Torlalor.UpdateManager.UpdateModel;
using Torlalor.UpdateManager.UpdateProcess;
using Xunit;
using E = Torlalor.UpdateManager.UpdateProcess.UpdateProcessControllerEvent;

namespace UpdateManager.Tests
{
    /// <summary>
    /// The rules the controller's branches rest on, through its protected members.
    /// </summary>
    public class ControllerRuleTests
    {
        // A dependent waits while its prerequisite is queued for install, downloading or waiting to download.
        [Fact]
        public void DependentWaitsWhileItsPrerequisiteIsPending()
        {
            // B names A as its prerequisite by id, while C has none.
            Update a = NewUpdate("A"), b = NewUpdate("B", "A"), c = NewUpdate("C");
            TestController controller = new TestController();

            // B is queued ahead of A, so A coming out first shows the dependent being skipped
            // rather than plain queue order.
            controller.Installs.Enqueue(b);
            controller.Installs.Enqueue(a);
            Assert.Same(a, controller.NextUpdateToInstall());

            // With A now downloading, C is handed out and B is still held back, so the next call
            // has nothing to give.
            controller.Active.Add(new UpdateDownloader(a));
            controller.Installs.Enqueue(c);
            Assert.Same(c, controller.NextUpdateToInstall());
            Assert.Null(controller.NextUpdateToInstall());

            controller.Active.Clear();
            // A download that is only waiting in the queue holds B back as well.
            controller.Queued.Enqueue(new UpdateDownloader(a));
            Assert.Null(controller.NextUpdateToInstall());

            controller.Queued.Clear();
            // With no trace of A left anywhere, B is finally returned.
            Assert.Same(b, controller.NextUpdateToInstall());
        }

        // A prerequisite older than the installed version fails the dependent with its own error, and
        // so does a prerequisite that failed in this session; neither dependent is installed.
        [Fact]
        public void UnmetOrFailedPrerequisiteFailsTheDependent()
        {
            using (new StandIns())
            {
                IList<Update> catalog = StandInTests.Catalog();
                TestController controller = new TestController();
                // The first pass gives catalog[1] an unmet prerequisite.
                controller.Installs.Enqueue(catalog[1]);
                controller.InstallQueued();

                // The second pass marks the prerequisite as failed in this session, which must
                // produce the other error code.
                catalog[0].UpdateVersion = "1.0.0.0";
                controller.FailedDownloads.Add(catalog[0]);
                controller.Installs.Enqueue(catalog[1]);
                controller.InstallQueued();

                // Success maps to 0, so an install that went through would show up as a 0 in this
                // sequence.
                Assert.Equal(new[] { (int)UpdateManagerErrors.FailedToInstallPrerequisiteError, (int)UpdateManagerErrors.FailedPrerequisiteError },
                    controller.Args<UpdateStatusEventArgs>(E.UpdateInstalled).Select(e => e.Success ? 0 : e.ErrorCode));
                Assert.Equal(0, controller.Count(E.UpdateInstalling));
                // The product's installed version is unchanged, so neither pass installed
                // anything.
                Assert.Equal("1.0.0.0", ProductController.GetInstalledProductVersion(catalog[1].ProductId));
            }
        }

        // A query's updates that failed in this session are not queued again; the others are
        // downloaded, up to the parallel-download limit.
        [Fact]
        public void QueryQueuesOnlyUpdatesThatHaveNotFailed()
        {
            using (new StandIns())
            {
                IList<Update> catalog = StandInTests.Catalog();
                // Two parallel downloads are allowed here, so only the failed-update filter can
                // explain why just one download starts.
                TestController controller = new TestController(new UpdateQuery(), 2);
                controller.FailedDownloads.Add(catalog[0]);

                Assert.True(controller.Query());
                // Waiting for one finished download ensures the list and downloading events have
                // already been recorded.
                controller.WaitFor(E.UpdateDownloaded);
                Assert.Equal(new[] { catalog[1] }, controller.Args<UpdateListPopulatedEventArgs>(E.DownloadListPopulated).Single().Updates);
                Assert.Equal(new[] { catalog[1] }, controller.Args<UpdateEventArgs>(E.UpdateDownloading).Select(e => e.Update));
            }
        }

        // The first connection error fails every queued download once and is reported once; later
        // connection errors are swallowed, other errors are always passed on.
        [Fact]
        public void LostConnectionFailsTheQueueOnceAndIsReportedOnce()
        {
            TestController controller = new TestController();
            controller.Queued.Enqueue(new UpdateDownloader(NewUpdate("A")));
            controller.Queued.Enqueue(new UpdateDownloader(NewUpdate("B")));

            // This is the first connection error, so it fails A and B, the two downloads queued at
            // that moment.
            controller.DownloaderError(UpdateManagerErrors.WebErrorExceptionThrown);
            // C is queued after the failure, so it must survive the swallowed errors that follow.
            controller.Queued.Enqueue(new UpdateDownloader(NewUpdate("C")));
            // A timeout is treated as another connection error and is swallowed.
            controller.DownloaderError(MinderUpdateErrors.UpdateDownloadTimeOut);
            controller.DownloaderError(DownloadManagerErrors.DM_INTEGRITY);

            Assert.Equal(new[] { "A", "B" }, controller.Args<UpdateStatusEventArgs>(E.UpdateDownloaded).Select(e => e.Update.UpdateId));
            // Each failed download carries the same 200 that is reported as the first error
            // number.
            Assert.All(controller.Args<UpdateStatusEventArgs>(E.UpdateDownloaded), e => Assert.Equal(200, e.ErrorCode));
            Assert.Equal(new[] { "A", "B" }, controller.FailedDownloads.Select(u => u.UpdateId));
            Assert.Single(controller.Queued);
            Assert.Equal(new[] { 200, (int)DownloadManagerErrors.DM_INTEGRITY },
                controller.Args<ErrorOccurredEventArgs>(E.ErrorOccurred).Select(e => e.Error.ErrorNumber));
        }

        // The overall rate is the sum of the latest rate of each download; a finished download leaves it.
        [Fact]
        public void DownloadRateIsTheSumOfTheActiveDownloads()
        {
            Update a = NewUpdate("A"), b = NewUpdate("B");
            UpdateDownloader downloaderA = new UpdateDownloader(a);
            TestController controller = new TestController();
            controller.Active.Add(downloaderA);

            // Traced: A at 100 gives 100; B at 50 gives 150; A at 150 replaces its own 100 to give
            // 200; A finishing drops it to leave 50.
            controller.Rate(a, 100);
            controller.Rate(b, 50);
            controller.Rate(a, 150);
            controller.Downloaded(downloaderA, new UpdateStatusEventArgs(a, true, 0));

            Assert.Equal(new double[] { 100, 150, 200, 50 }, controller.Args<DownloadRateUpdatedEventArgs>(E.DownloadRateUpdated).Select(e => e.DownloadRate));
            // A finished download moves its update to the install queue.
            Assert.Equal(new[] { a }, controller.Installs);
        }

        // Cancel stops the running download and removes its files and folder, cancels the queued
        // download and the queued install, and the process then reports itself cancelled.
        [Fact]
        public void CancelStopsDownloadsAndRemovesTheirFiles()
        {
            using (new StandIns(1000))
            {
                IList<Update> catalog = StandInTests.Catalog();
                Update queuedInstall = NewUpdate("Q");
                TestController controller = new TestController();
                controller.Installs.Enqueue(queuedInstall);
                controller.Queued.Enqueue(new UpdateDownloader(catalog[1]));
                // Only catalog[0] is started; catalog[1] waits in the queue behind it.
                controller.Download(new UpdateDownloader(catalog[0]));
                // Waiting for progress ensures the download is really running when Cancel arrives.
                controller.WaitFor(E.UpdateDownloadProgressUpdated);

                controller.Cancel();
                controller.WaitFor(E.UpdateInstallCancelled);
                // InstallUpdates runs once more after the cancel, and the asserts below expect
                // exactly one UpdateProcessCancelled and no completion or download result.
                controller.InstallQueued();

                Assert.Equal(new[] { catalog[0], catalog[1] }, controller.Args<UpdateEventArgs>(E.UpdateDownloadCancelled).Select(e => e.Update));
                Assert.Equal(new[] { queuedInstall }, controller.Args<UpdateEventArgs>(E.UpdateInstallCancelled).Select(e => e.Update));
                Assert.False(Directory.Exists(catalog[0].LocalDirectory));
                Assert.Equal(1, controller.Count(E.UpdateProcessCancelled));
                Assert.Equal(0, controller.Count(E.UpdateProcessCompleted) + controller.Count(E.UpdateDownloaded));
            }
        }

        // A paused download fetches nothing more; resumed, it fetches only the rest (Range) and the file is valid.
        [Fact]
        public void PausedDownloadResumesWhereItStopped()
        {
            using (StandIns standIns = new StandIns(4000))
            {
                Update update = StandInTests.Catalog()[0];
                string file = update.LocalDirectory + update.PrimaryFile.FileName;
                long fetched = 0, atPause = 0;
                ManualResetEvent paused = new ManualResetEvent(false), done = new ManualResetEvent(false);
                UpdateStatusEventArgs result = null;
                UpdateDownloader downloader = new UpdateDownloader(update);
                // The handler pauses on the first chunk with data; WaitOne(0) only tests the
                // event, so Pause is called on every chunk until DownloadPaused has fired.
                downloader.DownloadSizeCalculated += (sender, e) =>
                {
                    fetched += e.DownloadSize;
                    if (e.DownloadSize > 0 && !paused.WaitOne(0))
                    {
                        atPause = fetched;
                        downloader.Pause();
                    }
                };
                downloader.DownloadPaused += (sender, e) => paused.Set();
                downloader.Downloaded += (sender, e) => { result = e; done.Set(); };
                downloader.StartDownload(false);

                // The 20-second limit bounds a hang only and is not the pause itself.
                Assert.True(paused.WaitOne(TimeSpan.FromSeconds(20)), "not paused");
                Assert.False(done.WaitOne(500), "the download went on while paused");
                // fetched is a long written on the download's thread, so it is read atomically.
                Assert.Equal(atPause, Interlocked.Read(ref fetched));
                // The file on disk ends exactly where the pause began, so nothing was written
                // after it.
                Assert.Equal(atPause, new FileInfo(file).Length);
                Assert.True(atPause < update.Size);

                downloader.Resume();
                Assert.True(done.WaitOne(TimeSpan.FromSeconds(30)), "no Downloaded event");
                Assert.True(result.Success);
                // Had the resume fetched the file from the start, the sum would exceed Size;
                // equality means only the rest was fetched.
                Assert.Equal(update.Size, fetched);
                Assert.Equal(File.ReadAllBytes(Path.Combine(standIns.Www, update.PrimaryFile.Location)), File.ReadAllBytes(file));
            }
        }

        // The countdown dialog names each running product once, and updates of products that are not
        // running leave the list (to be installed at once).
        [Fact]
        public void AppKillDialogNamesRunningProductsOnceAndDropsTheOthers()
        {
            using (new StandIns())
            {
                IList<Update> catalog = StandInTests.Catalog();
                Update other = NewUpdate("not-running");
                other.ProductId = "{00000000-0000-0000-0000-000000000000}";
                List<Update> updates = new List<Update> { catalog[0], other, catalog[1] };
                // This process must be running before the dialog list is formed; finally stops it
                // even if an assert fails.
                Process product = TestController.StartFakeProduct();
                try
                {
                    object[] args = { updates, null, null };
                    // Invoke writes out and ref results back into args, so args[1] and args[2]
                    // hold the dialog text and the dropped updates afterwards.
                    typeof(UpdateProcessController).GetMethod("FormAppKillDialog", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(new UpdateProcessController(), args);

                    // The name keeps the blank of its ", " separator (Substring(1) drops the comma only).
                    Assert.Equal(" Example Product", args[1]);
                    // The update of the product that is not running comes back separately.
                    Assert.Equal(new[] { other }, (IList<Update>)args[2]);
                    // The caller's list is changed in place and keeps only the updates of the
                    // running product.
                    Assert.Equal(new[] { catalog[0], catalog[1] }, updates);
                }
                finally
                {
                    TestController.Stop(product);
                }
            }
        }

        // An unknown error number gets the "no details" text; every error of the four enums has its own.
        [Fact]
        public void UnknownErrorFallsBackWhileEveryErrorHasDetails()
        {
            // 12345 is used only as a number that none of the enums defines.
            Assert.Equal(Strings.ErrorDetailsNotFoundText, LocaleManager.GetErrorDetails(12345));
            // All four enums are flattened to their numbers; 0 is left out.
            int[] errors = new[] { typeof(DownloadManagerErrors), typeof(UpdateManagerErrors), typeof(MinderUpdateErrors), typeof(DownloadResult) }
                .SelectMany(type => Enum.GetValues(type).Cast<object>().Select(Convert.ToInt32)).Where(number => number != 0).ToArray();
            Assert.All(errors, number => Assert.NotEqual(Strings.ErrorDetailsNotFoundText, LocaleManager.GetErrorDetails(number)));
            // Distinct texts equal in count to the errors means no two errors share a text.
            Assert.Equal(errors.Length, errors.Select(LocaleManager.GetErrorDetails).Distinct().Count());
        }

        internal static Update NewUpdate(string id, params string[] prerequisites)
        {
            Update update = new Update { UpdateId = id, Name = id, UpdateVersion = "1.0.0.0" };
            update.PrerequisitesId.AddRange(prerequisites);
            return update;
        }
    }

    /// <summary>
    /// The real controller, recording every event it raises and opening its protected members to the tests.
    /// </summary>
    internal sealed class TestController : UpdateProcessController
    {
        /// <summary>
        /// This list is the lock and monitor for every recorder, reader and WaitFor.
        /// </summary>
        private readonly List<Tuple<E, EventArgs>> _events = new List<Tuple<E, EventArgs>>();

        internal TestController(IUpdateQuery query = null, int maxDownloads = 1)
        {
            // These fields are set after the base constructor has run, so the query and download
            // limit replace whatever it chose.
            _updateQuery = query;
            _maxDownloads = maxDownloads;
            // One recorder is added per enum value, so every event the controller raises lands in
            // the list in order.
            foreach (E name in Enum.GetValues(typeof(E)))
            {
                E recorded = name;
                AddEventSubscriber(name, new Action<object, EventArgs>((sender, e) =>
                {
                    lock (_events)
                    {
                        _events.Add(Tuple.Create(recorded, e));
                        // This wakes any WaitFor blocked on the list so it can check the new
                        // entry.
                        Monitor.PulseAll(_events);
                    }
                }));
            }
        }

        /// <summary>
        /// These expose the controller's own collections and not copies, so tests can fill and
        /// inspect them directly.
        /// </summary>
        internal Queue<Update> Installs { get { return _queuedInstallations; } }
        internal List<IUpdateDownloader> Active { get { return _activeDownloads; } }
        internal Queue<IUpdateDownloader> Queued { get { return _queuedDownloads; } }
        internal List<Update> FailedDownloads { get { return _failedDownloads; } }

        internal Update NextUpdateToInstall() { return GetNextUpdateToInstall(); }
        internal void InstallQueued() { InstallUpdates(); }
        internal bool Query() { return QueryForMoreUpdates(); }
        internal void Download(IUpdateDownloader downloader) { StartDownload(downloader); }
        /// <summary>
        /// Each wrapper calls a protected handler exactly as a downloader event would; null is
        /// passed where the handler's sender is not needed.
        /// </summary>
        internal void Rate(Update update, double rate) { Downloader_DownloadRateUpdated(null, new UpdateDownloadRateUpdatedEventArgs(update, rate)); }
        internal void Downloaded(IUpdateDownloader downloader, UpdateStatusEventArgs e) { Downloader_Downloaded(downloader, e); }
        internal void DownloaderError(Enum error) { Downloader_ErrorOccurred(null, new ErrorOccurredEventArgs(new ErrorException(error))); }

        /// <summary>
        /// The names are copied under the lock so callers can enumerate them while downloads still
        /// add events.
        /// </summary>
        internal IList<E> Names()
        {
            lock (_events)
            {
                return _events.Select(e => e.Item1).ToList();
            }
        }

        /// <summary>
        /// The cast throws if a test asks for the wrong argument type for that event.
        /// </summary>
        internal IList<T> Args<T>(E name) where T : EventArgs
        {
            lock (_events)
            {
                return _events.Where(e => e.Item1 == name).Select(e => (T)e.Item2).ToList();
            }
        }

        internal int Count(E name)
        {
            // The count is taken from a snapshot, so events raised later are not included.
            return Names().Count(n => n == name);
        }

        /// <summary>Waits (at most a minute) until the event has been raised.</summary>
        internal void WaitFor(E name)
        {
            DateTime end = DateTime.UtcNow.AddMinutes(1);
            lock (_events)
            {
                while (!_events.Any(e => e.Item1 == name))
                {
                    TimeSpan left = end - DateTime.UtcNow;
                    // Wait releases the lock until it is pulsed or the time runs out. left is
                    // checked first so Wait never gets a negative span, and the message lists what
                    // was raised instead.
                    Assert.True(left > TimeSpan.Zero && Monitor.Wait(_events, left), name + " was not raised after " + string.Join(", ", _events.Select(e => e.Item1)));
                }
            }
        }

        /// <summary>
        /// Checks every 20 ms and fails after 30 seconds.
        /// </summary>
        internal static void Poll(Func<bool> condition, string failure)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(30), failure);
                Thread.Sleep(20);
            }
        }

        /// <summary>Starts a process that the installer service counts as the example product running.</summary>
        internal static Process StartFakeProduct()
        {
            // Copying the program under a new file name makes the process show up under the name
            // the lookup below searches for.
            string file = Path.Combine(TestFiles.NewFolder(), "example-product");
            File.Copy("/bin/sleep", file);
            // The argument 600 keeps the process alive well beyond any test.
            Process product = Process.Start(new ProcessStartInfo(file, "600") { UseShellExecute = false });
            // Process.Start returns before the process is visible by name, so this waits until it
            // is.
            Poll(() => Process.GetProcessesByName("example-product").Length > 0, "the fake product did not start");
            return product;
        }

        internal static void Stop(Process process)
        {
            // HasExited is checked first so an already finished process is not killed; WaitForExit
            // then makes sure it is gone before the test ends.
            if (!process.HasExited)
            {
                process.Kill();
            }
            process.WaitForExit();
        }
    }
}
