using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Torlalor.UpdateManager.Errors;
using Torlalor.UpdateManager.Remoting;
using Torlalor.UpdateManager.UpdateModel;
using Torlalor.UpdateManager.UpdateProcess;
using Torlalor.UpdateManager.UpdateProcess.Properties;
using Torlalor.UpdateManager.Utilities;
using Xceed.Grid;
using Xceed.Grid.Viewers;
using Xunit;

namespace UpdateManager.Tests
{
    /// <summary>
    /// Jobs that show in the window, run through UpdateProcessManager with the stand-ins, and the
    /// view's rules.
    /// </summary>
    public class WindowTests
    {
        /// <summary>
        /// Both visibilities, so Get, Call and Hosted find private members of the view, the manager
        /// and the grid library alike.
        /// </summary>
        private const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        // The window opens with the updates queued; a second start is refused.
        [Fact]
        public void StartOpensTheWindowWithTheQueuedUpdates()
        {
            using (StandIns standIns = new StandIns())
            using (UiThread ui = new UiThread())
            {
                IList<Update> catalog = StandInTests.Catalog();
                // The first update is placed as if already downloaded, so it can be queued
                // straight for installation.
                MakeReady(standIns, catalog[0]);
                UpdateProcessManager manager = new UpdateProcessManager();
                // The view is created and inspected on the UI thread because the manager builds it
                // there and WinForms controls must be read from their own thread.
                UpdateProcessView view = ui.Invoke(() =>
                {
                    UpdateProcessView v = Start(manager, new List<Update> { catalog[1] }, new List<Update> { catalog[0] });
                    Assert.True(v.Visible);
                    // Row 1, not 0, because row 0 of the download grid holds the "Download rate"
                    // line, as the rate tests read it.
                    Assert.Equal(new object[] { catalog[1].Name, "Queued for download" }, Cells(v, "_downloadStatusGrid", 1));
                    Assert.Equal(new object[] { catalog[0].Name, "Queued for installation" }, Cells(v, "_installStatusGrid", 0));
                    Assert.Equal("Updates are installing, please wait...", v._statusLabel.Text);
                    Assert.True(v._okCancelButton.Enabled);
                    // The first process is still running here, so a second start on the same
                    // manager must throw.
                    Assert.Throws<InvalidOperationException>(() => manager.StartUpdateProcess(new List<Update> { catalog[1] }, new List<Update>(), 1, null));
                    return v;
                });
                FinishWithOk(ui, view);
            }
        }

        // Bad arguments of the manager's and the controller's StartUpdateProcess.
        [Fact]
        public void StartRefusesBadArguments()
        {
            using (UiThread ui = new UiThread())
            {
                // none is empty and one holds a single blank Update, enough to hit each argument
                // check before any download or install begins.
                List<Update> none = new List<Update>(), one = new List<Update> { new Update() };
                ui.Invoke(() =>
                {
                    UpdateProcessManager manager = new UpdateProcessManager();
                    Assert.Throws<ArgumentNullException>(() => manager.StartUpdateProcess(null, one, 1, null));
                    Assert.Throws<ArgumentNullException>(() => manager.StartUpdateProcess(one, null, 1, null));
                    // Both lists empty is refused even with valid other arguments; the third
                    // argument is refused at 0 by the manager and at -1 by the controller.
                    Assert.Throws<ArgumentException>(() => manager.StartUpdateProcess(none, none, 1, null));
                    Assert.Throws<ArgumentException>(() => manager.StartUpdateProcess(one, none, 0, null));

                    UpdateProcessController controller = new UpdateProcessController();
                    Assert.Throws<ArgumentNullException>(() => controller.StartUpdateProcess(null, one, 1, null));
                    Assert.Throws<ArgumentNullException>(() => controller.StartUpdateProcess(one, null, 1, null));
                    Assert.Throws<ArgumentException>(() => controller.StartUpdateProcess(none, none, 1, null));
                    Assert.Throws<ArgumentException>(() => controller.StartUpdateProcess(none, one, -1, null));
                });
            }
        }

        // A download that fails its check shows red "Download failed (n)" with a link to error n.
        [Fact]
        public void FailedCheckShowsTheErrorLink()
        {
            using (StandIns standIns = new StandIns())
            using (UiThread ui = new UiThread())
            {
                string catalogFile = Path.Combine(standIns.Www, "UpdateManager", "updates.xml");
                // Overwrites that 64-character value in the served catalog with zeros, so the
                // first update's downloaded file fails its check with DM_INTEGRITY.
                File.WriteAllText(catalogFile, File.ReadAllText(catalogFile).Replace("2eaa27b4aeba9948867a29d0988300d486a1668b796cbedb05a63e0ed1731ff1", new string('0', 64)));
                Update update = StandInTests.Catalog()[0];
                UpdateProcessView view = ui.Invoke(() => Start(new UpdateProcessManager(), new List<Update> { update }, new List<Update>()));

                // The status cell first shows plain text; only when the failure is handled does it
                // host a LinkLabel, so the wait keys on the hosted control's type.
                ui.WaitUntil("the link shows", () => Hosted(view, "_downloadStatusGrid", 1) is LinkLabel);
                ui.Invoke(() =>
                {
                    LinkLabel link = (LinkLabel)Hosted(view, "_downloadStatusGrid", 1);
                    int code = (int)DownloadManagerErrors.DM_INTEGRITY;
                    Assert.Equal("Download failed (" + code + ")", Shown(view, "_downloadStatusGrid", 1));
                    Assert.Equal(Color.Red, Grid(view, "_downloadStatusGrid").DataRows[1].Cells[1].ForeColor);
                    // The view keeps the error code per link in _linkLabelToErrorCode, so clicking
                    // the link can look up which error to show.
                    Assert.Equal(code, ((Dictionary<LinkLabel, int>)Get(view, "_linkLabelToErrorCode"))[link]);
                });
                // A file that failed its check must not be left where MakeReady would put a
                // finished download.
                Assert.False(File.Exists(update.LocalDirectory + update.PrimaryFile.FileName));
                FinishWithOk(ui, view);
            }
        }

        // "Pause all downloads" stops the download and shows it; resuming finishes it.
        [Fact]
        public void PauseAndResumeAllDownloads()
        {
            // At 2000 bytes per second the download lasts long enough to pause it partway.
            using (new StandIns(2000))
            using (UiThread ui = new UiThread())
            {
                Update update = StandInTests.Catalog()[0];
                string file = update.LocalDirectory + update.PrimaryFile.FileName;
                UpdateProcessView view = ui.Invoke(() => Start(new UpdateProcessManager(), new List<Update> { update }, new List<Update>()));
                // Waits both for the pause label to be enabled and for bytes to reach disk, so the
                // pause really interrupts a transfer in progress.
                ui.WaitUntil("the download runs", () => ((LinkLabel)Get(view, "_pauseLabel")).Enabled && File.Exists(file) && new FileInfo(file).Length > 0);

                ui.Invoke(() => Call(view, "_pauseLabel_Click", null, EventArgs.Empty));
                ui.WaitUntil("the row shows Paused", () => "Paused".Equals(Grid(view, "_downloadStatusGrid").DataRows[1].Cells[1].Value));
                // While paused the rate row reads 0 rather than the '-' shown for a zero rate in
                // RateTextUnits.
                Assert.Equal("Download rate: 0", ui.Invoke(() => Grid(view, "_downloadStatusGrid").DataRows[0].Cells[0].Value));
                // The server sends a piece every 100 ms: one may still land after the pause shows.
                Thread.Sleep(300);
                long pausedAt = new FileInfo(file).Length;
                Thread.Sleep(700);
                // The file must not grow over 700 ms after the 300 ms settle time, and must still
                // be short of the full size, or the pause did nothing.
                Assert.Equal(pausedAt, new FileInfo(file).Length);
                Assert.True(pausedAt < update.PrimaryFile.Size);

                // The same handler toggles back to resume; the update then finishes downloading
                // and leaves the download grid for the install grid.
                ui.Invoke(() => Call(view, "_pauseLabel_Click", null, EventArgs.Empty));
                ui.WaitUntil("the update moves to the install grid", () => Grid(view, "_installStatusGrid").DataRows.Count == 1);
                Assert.Equal(update.Name, ui.Invoke(() => Grid(view, "_installStatusGrid").DataRows[0].Cells[0].Value));
                FinishWithOk(ui, view);
                // FinishWithOk waited for _complete, so by now the install has run and its status
                // is final.
                Assert.Equal("Installation successful", ui.Invoke(() => Grid(view, "_installStatusGrid").DataRows[0].Cells[1].Value));
            }
        }

        // Cancel stops the download, removes its files, cancels the queued install; the button turns OK.
        [Fact]
        public void CancelStopsTheProcess()
        {
            // 1000 bytes per second keeps the first update downloading while Cancel is pressed.
            using (StandIns standIns = new StandIns(1000))
            using (UiThread ui = new UiThread())
            {
                IList<Update> catalog = StandInTests.Catalog();
                // The second update is ready but waits for its prerequisite, which is downloading.
                MakeReady(standIns, catalog[1]);
                string file = catalog[0].LocalDirectory + catalog[0].PrimaryFile.FileName;
                UpdateProcessView view = ui.Invoke(() => Start(new UpdateProcessManager(), new List<Update> { catalog[0] }, new List<Update> { catalog[1] }));
                ui.WaitUntil("the download runs", () => File.Exists(file) && new FileInfo(file).Length > 0);

                // While the process runs, the button acts as Cancel; afterwards the same button
                // acts as OK.
                ui.Invoke(() => view._okCancelButton.PerformClick());
                ui.WaitUntil("the process is cancelled", () => view._statusLabel.Text == "The update process was cancelled.");
                ui.Invoke(() =>
                {
                    Assert.Equal("Download cancelled", Grid(view, "_downloadStatusGrid").DataRows[1].Cells[1].Value);
                    Assert.Equal("Installation cancelled", Grid(view, "_installStatusGrid").DataRows[0].Cells[1].Value);
                    Assert.True(view._okCancelButton.Enabled);
                    Assert.Equal("OK", ((ToolTip)Get(view, "_toolTip")).GetToolTip(view._okCancelButton));
                    // Comparing one pixel shows the button image was swapped to the OK resource,
                    // since a new Bitmap would not compare equal by reference.
                    Assert.Equal(Resources.Ok_UM_v3.GetPixel(0, 0), ((Bitmap)view._okCancelButton.Image).GetPixel(0, 0));
                });
                // Cancelling removes the whole local folder of the partial download, not just its
                // file.
                Assert.False(Directory.Exists(catalog[0].LocalDirectory));
                FinishWithOk(ui, view);
            }
        }

        // The "close product" dialog shows while the product runs and closes when it ends.
        [Fact]
        public void InstallWaitsForTheRunningProduct()
        {
            using (StandIns standIns = new StandIns())
            using (UiThread ui = new UiThread())
            {
                Process product = StartProduct();
                try
                {
                    Update update = StandInTests.Catalog()[0];
                    UpdateProcessView view = StartUntilProductDialog(standIns, ui, update);

                    // Ending the product lets the waiting install continue; the dialog should
                    // close on its own within 10 seconds.
                    product.Kill();
                    ui.WaitUntil("the dialog closes", () => ProductDialog() == null, 10);
                    ui.WaitUntil("the install succeeds", () => "Installation successful".Equals(Grid(view, "_installStatusGrid").DataRows[0].Cells[1].Value));
                    FinishWithOk(ui, view);
                }
                finally
                {
                    // End runs even on failure so the 600-second sleep process never outlives the
                    // test.
                    End(product);
                }
            }
        }

        // Cancel in the "close product" dialog cancels the install.
        [Fact]
        public void ProductDialogCancelStopsTheInstall()
        {
            using (StandIns standIns = new StandIns())
            using (UiThread ui = new UiThread())
            {
                Process product = StartProduct();
                try
                {
                    Update update = StandInTests.Catalog()[0];
                    UpdateProcessView view = StartUntilProductDialog(standIns, ui, update);

                    // The dialog's cancel button is private, so it is fetched by field name and
                    // clicked on the UI thread.
                    ui.Invoke(() => ((Button)Get(ProductDialog(), "_cancelButton")).PerformClick());
                    ui.WaitUntil("the process ends", () => (bool)Get(view, "_complete"), 10);
                    Assert.Null(ui.Invoke(() => ProductDialog()));
                    Assert.NotEqual("Installation successful", ui.Invoke(() => Shown(view, "_installStatusGrid", 0)));
                    // The installer service's registry still reports the version it started with,
                    // so the cancelled install changed nothing.
                    Assert.Equal("1.0.0.0", ProductController.GetInstalledProductVersion(update.ProductId));
                    FinishWithOk(ui, view);
                }
                finally
                {
                    End(product);
                }
            }
        }

        // Closing before completion hides to the tray, double-click restores; OK after completion finishes.
        [Fact]
        public void OkAfterCompletionFinishesTheProcess()
        {
            using (StandIns standIns = new StandIns())
            using (UiThread ui = new UiThread())
            {
                IList<Update> catalog = StandInTests.Catalog();
                Update update = catalog[0];
                MakeReady(standIns, update);
                ManualResetEvent finished = new ManualResetEvent(false);
                UpdateProcessManager manager = new UpdateProcessManager();
                // The event sets a ManualResetEvent so the test thread can wait on it without
                // blocking the UI thread.
                manager.UpdateProcessFinished += (sender, e) => finished.Set();
                UpdateProcessView view = ui.Invoke(() =>
                {
                    UpdateProcessView v = Start(manager, new List<Update>(), new List<Update> { update });
                    NotifyIcon tray = (NotifyIcon)Get(v, "notifyIconUM");
                    // Closing before completion hides the window and shows the tray icon instead
                    // of ending the process.
                    v.Close();
                    Assert.False(v.Visible);
                    Assert.True(tray.Visible);
                    // The tray handler is called directly with the icon as sender, standing for a
                    // user's double-click.
                    Call(v, "notifyIconUM_DoubleClick", tray, EventArgs.Empty);
                    Assert.True(v.Visible);
                    Assert.False(tray.Visible);
                    return v;
                });
                // A zero timeout checks the event without waiting: the process must not count as
                // finished before OK is pressed.
                Assert.False(finished.WaitOne(0));
                FinishWithOk(ui, view);
                Assert.True(finished.WaitOne(TimeSpan.FromSeconds(10)), "UpdateProcessFinished not raised");

                // Once finished, the manager starts another process.
                MakeReady(standIns, catalog[1]);
                // The same manager accepts a new start once the previous process finished, unlike
                // the refused second start earlier.
                FinishWithOk(ui, ui.Invoke(() => Start(manager, new List<Update>(), new List<Update> { catalog[1] })));
            }
        }

        // Automatic installation with the window open (an error dialog's owner has its handle): the last install
        // ends the process instead of hiding the window to the tray.
        [Fact]
        public void AutomaticInstallationEndsWithTheWindowOpen()
        {
            using (StandIns standIns = new StandIns())
            using (UiThread ui = new UiThread())
            {
                Update update = StandInTests.Catalog()[0];
                MakeReady(standIns, update);
                // updateInstallingStatus is static, so entries left by earlier tests in the same
                // run are cleared first.
                UpdateProcessController.updateInstallingStatus.Clear();
                // SetSetting changes the loaded configuration for the whole test run, so the
                // finally block restores it even if an assertion fails.
                StandIns.SetSetting("AutomaticallyInstallUpdates", "true");
                try
                {
                    ManualResetEvent finished = new ManualResetEvent(false);
                    UpdateProcessManager manager = new UpdateProcessManager();
                    manager.UpdateProcessFinished += (sender, e) => finished.Set();
                    UpdateProcessView view = ui.Invoke(() =>
                    {
                        UpdateProcessView v = Start(manager, new List<Update>(), new List<Update> { update });
                        // Showing the window gives it a handle, the case where an error dialog
                        // could have it as owner.
                        v.Show();
                        return v;
                    });
                    Assert.True(finished.WaitOne(TimeSpan.FromSeconds(30)), "UpdateProcessFinished not raised");
                    // With automatic installation the last install ends the process, so the tray
                    // icon never appears.
                    Assert.False(ui.Invoke(() => ((NotifyIcon)Get(view, "notifyIconUM")).Visible));
                }
                finally
                {
                    StandIns.SetSetting("AutomaticallyInstallUpdates", "false");
                }
            }
        }

        // A window moved, then hidden, reopens where it was.
        [Fact]
        public void WindowReopensWhereItWasMoved()
        {
            using (UiThread ui = new UiThread())
            {
                Point moved = ui.Invoke(() =>
                {
                    // LocationSavingForm keeps its location between instances, so a second form
                    // opens where the first was left.
                    using (LocationSavingForm first = new LocationSavingForm { Size = new Size(200, 120) })
                    {
                        first.Show();
                        // Somewhere else than the last run of this test left it.
                        first.Location = new Point(first.Location.X == 37 ? 41 : 37, 29);
                        first.Hide();
                        return first.Location;
                    }
                });
                ui.Invoke(() =>
                {
                    using (LocationSavingForm second = new LocationSavingForm { Size = new Size(200, 120) })
                    {
                        second.Show();
                        Assert.Equal(moved, second.Location);
                    }
                });
            }
        }

        // The rate text: '-' for nothing (or less), bytes up to 1 KB, KB up to 1 MB, then MB.
        [Fact]
        public void RateTextUnits()
        {
            using (UiThread ui = new UiThread())
            {
                ui.Invoke(() =>
                {
                    // The view is made directly, without the manager, and its handlers are called
                    // with a null sender as the controller's events would call them.
                    using (UpdateProcessView view = new UpdateProcessView())
                    {
                        Func<double, object> rate = value =>
                        {
                            Call(view, "Controller_DownloadRateUpdated", null, new DownloadRateUpdatedEventArgs(value));
                            return Grid(view, "_downloadStatusGrid").DataRows[0].Cells[0].Value;
                        };
                        Assert.Equal("Download rate: -", rate(0));
                        Assert.Equal("Download rate: -", rate(-5));
                        // 1024 still shows bytes and 1048576 still shows KB, so the unit changes
                        // only above 1 KB and 1 MB; 1536 / 1024 gives 1.5 KB/s and 1572864 /
                        // 1048576 gives 1.5 MB/s.
                        Assert.Equal("Download rate: 1024.0 B/s", rate(1024));
                        Assert.Equal("Download rate: 1.5 KB/s", rate(1536));
                        Assert.Equal("Download rate: 1024.0 KB/s", rate(1048576));
                        Assert.Equal("Download rate: 1.5 MB/s", rate(1572864));
                    }
                });
            }
        }

        // The size label adds up the deltas; KB of KB under 1 MB total, KB of MB, then MB of MB.
        [Fact]
        public void SizeLabelUnits()
        {
            using (UiThread ui = new UiThread())
            {
                ui.Invoke(() =>
                {
                    using (UpdateProcessView view = new UpdateProcessView())
                    {
                        Func<long, long, string> size = (delta, total) =>
                        {
                            Call(view, "Controller_DownloadSizeCalculated", null, new DownloadSizeCalculatedEventArgs(delta, total));
                            return view._downloadStatusLabel.Text;
                        };
                        // Deltas accumulate: 800000 / 1024 is about 781 KB total; adding 512000
                        // makes 500 KB; a 2097152 total with delta 0 keeps 500 KB but shows 2 MB;
                        // adding 536576 reaches 1048576, shown as 1 MB.
                        Assert.Equal("Downloaded 0 KB of 781 KB", size(0, 800000));
                        Assert.Equal("Downloaded 500 KB of 781 KB", size(512000, 800000));
                        Assert.Equal("Downloaded 500 KB of 2 MB", size(0, 2097152));
                        Assert.Equal("Downloaded 1 MB of 2 MB", size(536576, 2097152));
                    }
                });
            }
        }

        /// <summary>
        /// Must run on the UI thread; the manager creates the view itself, so the test reads it
        /// back from the manager's m_view field.
        /// </summary>
        private static UpdateProcessView Start(UpdateProcessManager manager, IList<Update> download, IList<Update> install)
        {
            manager.StartUpdateProcess(download, install, 1, null);
            return (UpdateProcessView)Get(manager, "m_view");
        }

        /// <summary>
        /// Waits for the view's _complete flag (default 30 seconds), clicks the button, now OK, and
        /// checks the window was hidden.
        /// </summary>
        private static void FinishWithOk(UiThread ui, UpdateProcessView view)
        {
            ui.WaitUntil("the process ends", () => (bool)Get(view, "_complete"));
            ui.Invoke(() => view._okCancelButton.PerformClick());
            Assert.False(ui.Invoke(() => view.Visible));
        }

        // Puts the update's file in its folder, as a finished download leaves it.
        /// <summary>
        /// Starts the process with the update ready to install and waits for the "close product" dialog.
        /// </summary>
        private static UpdateProcessView StartUntilProductDialog(StandIns standIns, UiThread ui, Update update)
        {
            // The file is placed before starting so only an install is queued, and the dialog can
            // appear without any download.
            MakeReady(standIns, update);
            UpdateProcessView view = ui.Invoke(() => Start(new UpdateProcessManager(), new List<Update>(), new List<Update> { update }));
            ui.WaitUntil("the dialog shows", () => ProductDialog() != null);
            return view;
        }

        private static void MakeReady(StandIns standIns, Update update)
        {
            Directory.CreateDirectory(update.LocalDirectory);
            File.Copy(Path.Combine(standIns.Www, update.PrimaryFile.Location), update.LocalDirectory + update.PrimaryFile.FileName);
        }

        // A process the installer service takes for the running example product.
        private static Process StartProduct()
        {
            // A copy of /bin/sleep under its own name stands for the product; chmod makes the copy
            // executable and the argument keeps it alive for 600 seconds.
            string executable = Path.Combine(TestFiles.NewFolder(), "example-product");
            File.Copy("/bin/sleep", executable);
            Process.Start("chmod", "+x \"" + executable + "\"").WaitForExit();
            Process product = Process.Start(new ProcessStartInfo(executable, "600") { UseShellExecute = false });
            Stopwatch watch = Stopwatch.StartNew();
            // Polls until the product id reads as running, but returns after 10 seconds either
            // way, so later waits report the failure.
            while (!ProductController.CheckProductIsRunning("{6B1D5F3A-2C4E-4F8B-9A7D-1E2F3A4B5C6D}") && watch.Elapsed.TotalSeconds < 10)
            {
                Thread.Sleep(50);
            }
            return product;
        }

        /// <summary>
        /// Kills only a process still running, then waits so it has fully exited before the test
        /// goes on.
        /// </summary>
        private static void End(Process process)
        {
            if (!process.HasExited)
            {
                process.Kill();
            }
            process.WaitForExit();
        }

        /// <summary>
        /// Only visible dialogs count, so a hidden ProductRunningForm still in OpenForms reads as
        /// closed.
        /// </summary>
        private static ProductRunningForm ProductDialog()
        {
            return Application.OpenForms.OfType<ProductRunningForm>().FirstOrDefault(form => form.Visible);
        }

        private static GridControl Grid(UpdateProcessView view, string name)
        {
            return (GridControl)Get(view, name);
        }

        /// <summary>
        /// The first two cells of a row, the update's name and its status text.
        /// </summary>
        private static object[] Cells(UpdateProcessView view, string grid, int row)
        {
            DataRow dataRow = Grid(view, grid).DataRows[row];
            return new[] { dataRow.Cells[0].Value, dataRow.Cells[1].Value };
        }

        // What a status cell shows: the text of its link, or its value.
        private static object Shown(UpdateProcessView view, string grid, int row)
        {
            LinkLabel link = Hosted(view, grid, row) as LinkLabel;
            return link != null ? link.Text : Grid(view, grid).DataRows[row].Cells[1].Value;
        }

        // The control a cell shows instead of its text.
        private static Control Hosted(UpdateProcessView view, string grid, int row)
        {
            // A cell with no viewer manager shows only text; otherwise its Control property is
            // read by reflection to get the hosted control.
            CellViewerManager viewer = Grid(view, grid).DataRows[row].Cells[1].CellViewerManager;
            return viewer == null ? null : (Control)typeof(CellViewerManager).GetProperty("Control", Members).GetValue(viewer, null);
        }

        private static object Get(object target, string field)
        {
            // Walks up the base types because GetField with these flags does not return private
            // fields declared on a base class.
            for (Type type = target.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo info = type.GetField(field, Members);
                if (info != null)
                {
                    return info.GetValue(target);
                }
            }
            // Names the runtime type and field so a renamed field fails clearly instead of
            // returning null.
            throw new MissingFieldException(target.GetType().Name, field);
        }

        private static void Call(object target, string method, params object[] arguments)
        {
            // Looks up the method on the runtime type with both visibilities; the params array
            // becomes the handler's (sender, e) arguments.
            target.GetType().GetMethod(method, Members).Invoke(target, arguments);
        }
    }
}
