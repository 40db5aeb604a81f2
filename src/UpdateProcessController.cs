using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading;
using Torlalor.UpdateManager.UpdateModel;
using Torlalor.UpdateManager.Errors;
using Torlalor.UpdateManager.Utilities;
using Torlalor.UpdateManager.Remoting;
using Microsoft.Win32;
using System.Windows.Forms;
using System.IO;
using System.Linq;
using System.Globalization;
using Torlalor.UpdateManager.UpdateLib.UpdateModel;
using Torlalor.UpdateProcess.HelperDialogs;
using Torlalor.UpdateManager.FCL_Wrappers;
using System.Collections;

namespace Torlalor.UpdateManager.UpdateProcess
{
    /// <summary>
    /// Handles installation of an update.  Supports downloading an update if the DownloadManager is specified.
    /// Otherwise, just installs the specified update.
    /// </summary>
    internal class UpdateProcessController : EventPublisher<UpdateProcessControllerEvent>, IUpdateProcessController
    {
        protected Queue<Update> _queuedInstallations;

        protected Thread _installerThread;

        protected IUpdateProcessInstaller _installer;

        protected static bool _restartStatus;

        protected Queue<IUpdateDownloader> _queuedDownloads;

        protected List<IUpdateDownloader> _activeDownloads;

        protected int _maxDownloads;

        protected Dictionary<Update, double> _downloadRates;

        protected bool _installOnly;

        protected IUpdateQuery _updateQuery;

        protected List<Update> _failedDownloads;

        protected List<Update> _failedInstalls;

        protected List<Update> _skippedInstalls;

        protected bool _cancelled;

        protected bool _anythingCancelled;

        protected bool _cancelInProgress;

        protected bool _downloadsPaused;

        protected Update _selfUpdate;

        #region AutomaticInstallUpdates
        long totSize = 0;
        ScheduleInfo scheduleInformation;
        private TimeSpan countDownTimer;
        System.Windows.Forms.Timer dialogBoxTimer;
        AutomaticallyInstallUpdatesMsg frmAutomaticallyInstallUpdatesMsg;

        private bool downloadCompleted = false;

        private IList<Update> requireDownloadList = null;

        private static IList<Update> internalTotalList;
        #endregion

        #region Public static members.

        /// <summary>
        /// Static map keyed by update. FormAppKillDialog adds each update once with a value of
        /// false.
        /// </summary>
        public static Dictionary<object, bool> updateInstallingStatus = new Dictionary<object, bool>();

        /// <summary>
        /// Static, so it is shared by all instances. Once set, it stays set for the life of the
        /// process.
        /// </summary>
        private static bool updateInstallingStatusFilled = false;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes the queues, lists and synchronization lock.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public UpdateProcessController()
        {
            _queuedInstallations = new Queue<Update>();
            _queuedDownloads = new Queue<IUpdateDownloader>();
            _activeDownloads = new List<IUpdateDownloader>();
            _maxDownloads = 1;
            _downloadRates = new Dictionary<Update, double>();
            _failedDownloads = new List<Update>();
            _failedInstalls = new List<Update>();
            _skippedInstalls = new List<Update>();
            _syncLock = new object();
        }

        #endregion Constructors

        #region Public Events

        /// <summary>
        /// This event is raised before an update begins being installed.
        /// </summary>
        public event EventHandler<UpdateEventArgs> UpdateInstalling
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            add
            {
                AddEventSubscriber(UpdateProcessControllerEvent.UpdateInstalling, value);
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            remove
            {
                RemoveEventSubscriber(UpdateProcessControllerEvent.UpdateInstalling, value);
            }
        }

        /// <summary>
        /// This event is raised if the installation of an update was cancelled.
        /// </summary>
        public event EventHandler<UpdateEventArgs> UpdateInstallCancelled
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            add
            {
                AddEventSubscriber(UpdateProcessControllerEvent.UpdateInstallCancelled, value);
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            remove
            {
                RemoveEventSubscriber(UpdateProcessControllerEvent.UpdateInstallCancelled, value);
            }
        }

        /// <summary>
        /// This event is raised after an update has completed being installed.  Check the event
        /// arguments to determine the success of the installation.
        /// </summary>
        public event EventHandler<UpdateStatusEventArgs> UpdateInstalled
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            add
            {
                AddEventSubscriber(UpdateProcessControllerEvent.UpdateInstalled, value);
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            remove
            {
                RemoveEventSubscriber(UpdateProcessControllerEvent.UpdateInstalled, value);
            }
        }

        /// <summary>
        /// This event is raised before installing a product update that requires the product itself be closed.
        /// Check to see if cancel has been set, and if so, cancel the process if able.  If not able to cancel, set the
        /// Continue property to true so the process continues.  The Message property may contain a message to display
        /// to the user before the product is closed.
        /// </summary>
        public event EventHandler<ProductCloseRequiredEventArgs> ProductCloseRequired
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            add
            {
                AddEventSubscriber(UpdateProcessControllerEvent.ProductCloseRequired, value);
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            remove
            {
                RemoveEventSubscriber(UpdateProcessControllerEvent.ProductCloseRequired, value);
            }
        }

        /// <summary>
        /// This event is raised before installing a product update and the product itself is running.
        /// Check to see if cancel has been set, and if so, cancel the process if able.  If not able to cancel, set the
        /// Continue property to true so the process continues.  The OpenedItemForCloseRequest property lists the items
        /// that are open and should be closed.
        /// </summary>
        public event EventHandler<System.EventArgs> ProductRunningDialogCloseRequired
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            add
            {
                AddEventSubscriber(UpdateProcessControllerEvent.ProductRunningDialogCloseRequired, value);
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            remove
            {
                RemoveEventSubscriber(UpdateProcessControllerEvent.ProductRunningDialogCloseRequired, value);
            }
        }

        /// <summary>
        /// This event is raised if a restart is required.
        /// </summary>
        public event EventHandler<System.EventArgs> RestartRequired
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            add
            {
                AddEventSubscriber(UpdateProcessControllerEvent.RestartRequired, value);
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            remove
            {
                RemoveEventSubscriber(UpdateProcessControllerEvent.RestartRequired, value);
            }
        }

        /// <summary>
        /// This event is raised before an update begins to be downloaded.
        /// </summary>
        public event EventHandler<UpdateEventArgs> UpdateDownloading
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            add
            {
                AddEventSubscriber(UpdateProcessControllerEvent.UpdateDownloading, value);
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            remove
            {
                RemoveEventSubscriber(UpdateProcessControllerEvent.UpdateDownloading, value);
            }
        }

        /// <summary>
        /// This event is raised if an update's download has been cancelled.
        /// </summary>
        public event EventHandler<UpdateEventArgs> UpdateDownloadCancelled
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            add
            {
                AddEventSubscriber(UpdateProcessControllerEvent.UpdateDownloadCancelled, value);
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            remove
            {
                RemoveEventSubscriber(UpdateProcessControllerEvent.UpdateDownloadCancelled, value);
            }
        }

        /// <summary>
        /// This event is raised when an update's download progress has changed.
        /// </summary>
        public event EventHandler<UpdateDownloadProgressUpdatedEventArgs> UpdateDownloadProgressUpdated
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            add
            {
                AddEventSubscriber(UpdateProcessControllerEvent.UpdateDownloadProgressUpdated, value);
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            remove
            {
                RemoveEventSubscriber(UpdateProcessControllerEvent.UpdateDownloadProgressUpdated, value);
            }
        }

        /// <summary>
        /// This event is raised when the overall download rate of all active downloads changes.  Gets the download
        /// rate in Kilobytes per second.  This overall rate is the total rate of all active downloads.
        /// </summary>
        public event EventHandler<DownloadRateUpdatedEventArgs> DownloadRateUpdated
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            add
            {
                AddEventSubscriber(UpdateProcessControllerEvent.DownloadRateUpdated, value);
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            remove
            {
                RemoveEventSubscriber(UpdateProcessControllerEvent.DownloadRateUpdated, value);
            }
        }

        /// <summary>
        /// This event is raised when an update's download has been paused.
        /// </summary>
        public event EventHandler<UpdateEventArgs> UpdateDownloadPaused
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            add
            {
                AddEventSubscriber(UpdateProcessControllerEvent.UpdateDownloadPaused, value);
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            remove
            {
                RemoveEventSubscriber(UpdateProcessControllerEvent.UpdateDownloadPaused, value);
            }
        }

        /// <summary>
        /// This event is raised when an update's download has been resumed.
        /// </summary>
        public event EventHandler<UpdateEventArgs> UpdateDownloadResumed
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            add
            {
                AddEventSubscriber(UpdateProcessControllerEvent.UpdateDownloadResumed, value);
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            remove
            {
                RemoveEventSubscriber(UpdateProcessControllerEvent.UpdateDownloadResumed, value);
            }
        }

        /// <summary>
        /// This event is raised after an update had completed being downloaded.  Check the event
        /// arguments to determine the success of the download.
        /// </summary>
        public event EventHandler<UpdateStatusEventArgs> UpdateDownloaded
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            add
            {
                AddEventSubscriber(UpdateProcessControllerEvent.UpdateDownloaded, value);
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            remove
            {
                RemoveEventSubscriber(UpdateProcessControllerEvent.UpdateDownloaded, value);
            }
        }

        /// <summary>
        /// This event is raised after the list of updates to install has been populated.
        /// This event is raised before the update process begins.
        /// </summary>
        public event EventHandler<UpdateListPopulatedEventArgs> InstallListPopulated
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            add
            {
                AddEventSubscriber(UpdateProcessControllerEvent.InstallListPopulated, value);
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            remove
            {
                RemoveEventSubscriber(UpdateProcessControllerEvent.InstallListPopulated, value);
            }
        }

        /// <summary>
        /// This event is raised after the list of updates to download has been populated.
        /// This event is raised before the update process begins.
        /// </summary>
        public event EventHandler<UpdateListPopulatedEventArgs> DownloadListPopulated
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            add
            {
                AddEventSubscriber(UpdateProcessControllerEvent.DownloadListPopulated, value);
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            remove
            {
                RemoveEventSubscriber(UpdateProcessControllerEvent.DownloadListPopulated, value);
            }
        }

        /// <summary>
        /// This event is raised after the update process has been started and the download and install list populated.
        /// </summary>
        public event EventHandler UpdateProcessStarted
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            add
            {
                AddEventSubscriber(UpdateProcessControllerEvent.UpdateProcessStarted, value);
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            remove
            {
                RemoveEventSubscriber(UpdateProcessControllerEvent.UpdateProcessStarted, value);
            }
        }

        /// <summary>
        /// This event is raised when the update process has completed.
        /// </summary>
        public event EventHandler<UpdateProcessCompletedEventArgs> UpdateProcessCompleted
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            add
            {
                AddEventSubscriber(UpdateProcessControllerEvent.UpdateProcessCompleted, value);
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            remove
            {
                RemoveEventSubscriber(UpdateProcessControllerEvent.UpdateProcessCompleted, value);
            }
        }

        /// <summary>
        /// This event is raised when the update process has been cancelled.
        /// </summary>
        public event EventHandler UpdateProcessCancelled
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            add
            {
                AddEventSubscriber(UpdateProcessControllerEvent.UpdateProcessCancelled, value);
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            remove
            {
                RemoveEventSubscriber(UpdateProcessControllerEvent.UpdateProcessCancelled, value);
            }
        }

        /// <summary>
        /// This event is raised when the update process has been completed and no self update
        /// has to be run.
        /// </summary>
        public event EventHandler Finished
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            add
            {
                AddEventSubscriber(UpdateProcessControllerEvent.Finished, value);
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            remove
            {
                RemoveEventSubscriber(UpdateProcessControllerEvent.Finished, value);
            }
        }

        /// <summary>
        /// This event is raised when an error has occurred during the installation or downloading of an update.
        /// </summary>
        public event EventHandler<ErrorOccurredEventArgs> ErrorOccurred
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            add
            {
                AddEventSubscriber(UpdateProcessControllerEvent.ErrorOccurred, value);
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            remove
            {
                RemoveEventSubscriber(UpdateProcessControllerEvent.ErrorOccurred, value);
            }
        }

        /// <summary>
        /// This event is raised when the system resumes from standby mode and there is no internet connection.
        /// </summary>
        public event EventHandler NoConnectionOnResumeFromSystemStandby
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            add
            {
                AddEventSubscriber(UpdateProcessControllerEvent.NoConnectionOnResumeFromSystemStandby, value);
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            remove
            {
                RemoveEventSubscriber(UpdateProcessControllerEvent.NoConnectionOnResumeFromSystemStandby, value);
            }
        }

        /// <summary>
        /// This event is raised when the update manager is about to auto update itself.
        /// Does not apply to manual updates. 
        /// </summary>
        public event EventHandler SelfUpdateInstalling
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            add
            {
                AddEventSubscriber(UpdateProcessControllerEvent.SelfUpdateInstalling, value);
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            remove
            {
                RemoveEventSubscriber(UpdateProcessControllerEvent.SelfUpdateInstalling, value);
            }
        }

        /// <summary>
        /// This event is raised when the update manager is about to auto update itself and 
        /// restart is required. Does not apply to manual updates. 
        /// </summary>
        public event EventHandler SelfUpdateInstallingRestartRequired
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            add
            {
                AddEventSubscriber(UpdateProcessControllerEvent.SelfUpdateInstallingRestartRequired, value);
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            remove
            {
                RemoveEventSubscriber(UpdateProcessControllerEvent.SelfUpdateInstallingRestartRequired, value);
            }
        }

        /// <summary>
        /// This event is raised when the some update is about to get installed and 
        /// restart is required. Does not apply to self update. 
        /// </summary>
        public event EventHandler UpdateInstallingRestartRequired
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            add
            {
                AddEventSubscriber(UpdateProcessControllerEvent.UpdateInstallingRestartRequired, value);
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            remove
            {
                RemoveEventSubscriber(UpdateProcessControllerEvent.UpdateInstallingRestartRequired, value);
            }
        }
       
        /// <summary>
        /// This event is raised when the application has to exit so that a self update can be completed.
        /// </summary>
        public event EventHandler<ExitRequiredEventArgs> ExitRequired
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            add
            {
                AddEventSubscriber(UpdateProcessControllerEvent.ExitRequired, value);
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            remove
            {
                RemoveEventSubscriber(UpdateProcessControllerEvent.ExitRequired, value);
            }
        }

        /// <summary>
        /// This event is raised when Update Manager get restart required status. 
        /// </summary>
        public event EventHandler<SelfUpdateRestartRequiredStatusEventArgs> SelfUpdateInstallingRestartRequiredStatus
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            add
            {
                AddEventSubscriber(UpdateProcessControllerEvent.SelfUpdateInstallingRestartRequiredStatus, value);
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            remove
            {
                RemoveEventSubscriber(UpdateProcessControllerEvent.SelfUpdateInstallingRestartRequiredStatus, value);
            }
        }

        public event EventHandler<DownloadSizeCalculatedEventArgs> DownloadSizeCalculated
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            add
            {
                AddEventSubscriber(UpdateProcessControllerEvent.DownloadSizeCalculated, value);
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            remove
            {
                RemoveEventSubscriber(UpdateProcessControllerEvent.DownloadSizeCalculated, value);
            }
        }
        #endregion Public Events

        #region Public Methods

        /// <summary>
        /// Starts a new update process.  Must specify an updates requiring download, an installation
        /// queue of updates already downloaded, and a maximum number of simultaneous downloads to perform.
        /// This supports an integrated download and installation process, or installation only.
        /// </summary>
        /// <param name="updatesRequiringDownload">Initial list of updates requiring download.  Cannot be null,
        /// but can be empty.</param>
        /// <param name="updatesReadyToInstall">Initial list of updates ready to install.  Cannot be null,
        /// but can be empty.</param>
        /// <param name="maxDownloads">Maximum number of updates to download simultaneously.  Must be greater
        /// than 0.</param>
        ///  <param name="updateQuery">Optional query to use to query for updates during the process.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void StartUpdateProcess(IList<Update> updatesRequiringDownload, IList<Update> updatesReadyToInstall,
            int maxDownloads, IUpdateQuery updateQuery)
        {
            string prodName = string.Empty;
            IList<Update> installInternalList = new List<Update>();
            internalTotalList = new List<Update>();
            dialogBoxTimer = new System.Windows.Forms.Timer();
            UpdateScheduleInfo updateScheduleInfo = new UpdateScheduleInfo();
            scheduleInformation = updateScheduleInfo.scheduleInfo;
            // CountDownTime is in minutes, for example 5 gives a 5:00 countdown.
            countDownTimer = new TimeSpan(0, scheduleInformation.CountDownTime, 0);
            frmAutomaticallyInstallUpdatesMsg = new AutomaticallyInstallUpdatesMsg();
            // The field holds the same list instance as the parameter, so FormAppKillDialog's
            // removals also change the caller's list.
            requireDownloadList = updatesRequiringDownload;
            if (updatesRequiringDownload == null)
            {
                throw new ArgumentNullException("updatesRequiringDownload");
            }
            if (updatesReadyToInstall == null)
            {
                throw new ArgumentNullException("updatesReadyToInstall");
            }
            // Empty lists are allowed only with a query, because the installer loop can then pull
            // updates in later.
            if (updatesReadyToInstall.Count == 0 && updatesRequiringDownload.Count == 0 && updateQuery == null)
            {
                throw new ArgumentException("updatesReadyToInstall and updatesRequiringDownload cannot be empty lists unless query is not null.");
            }
            if (maxDownloads <= 0)
            {
                throw new ArgumentException("Max downloads must be greater than 0.");
            }

            _installOnly = false;
            _updateQuery = updateQuery;
            // Unsubscribed in PerformComplete. Until then, standby pauses and resumes these
            // downloads.
            SystemEvents.PowerModeChanged += new PowerModeChangedEventHandler(SystemEvents_PowerModeChanged);

            IUpdateDownloader downloader;
            lock (_syncLock)
            {
                foreach (Update update in updatesRequiringDownload)
                {
                    downloader = CreateDownloader(update);
                    _queuedDownloads.Enqueue(downloader);
                    // totSize keeps adding up across this call and every later query. It is the
                    // total reported with every size event.
                    totSize += update.Size;

                }
            }

            // With automatic install on, the list, size and started events are not raised, so no
            // progress lists are filled for the unattended run.
            if (scheduleInformation.AutomaticallyInstallUpdates == false)
            {
                FireEvent(UpdateProcessControllerEvent.DownloadListPopulated, new UpdateListPopulatedEventArgs(updatesRequiringDownload));
                FireEvent(UpdateProcessControllerEvent.DownloadSizeCalculated, new DownloadSizeCalculatedEventArgs(0, totSize));
            }

            // Fill the install list
            lock (_syncLock)
            {
                foreach (Update update in updatesReadyToInstall)
                {
                    _queuedInstallations.Enqueue(update);
                }
            }

            if (scheduleInformation.AutomaticallyInstallUpdates == false)
            {
                FireEvent(UpdateProcessControllerEvent.InstallListPopulated, new UpdateListPopulatedEventArgs(updatesReadyToInstall));

                FireEvent(UpdateProcessControllerEvent.UpdateProcessStarted, EventArgs.Empty);
            }
            if (scheduleInformation.AutomaticallyInstallUpdates)
            {
                foreach (Update update in updatesRequiringDownload)
                {
                    internalTotalList.Add(update);
                }

                FormAppKillDialog(updatesRequiringDownload, out prodName, out installInternalList);
                if (!string.IsNullOrEmpty(prodName))
                {
                    setTimer();
                    // One second is taken off before the dialog opens, so the first text shown
                    // already counts down from the configured minutes.
                    countDownTimer = countDownTimer.Subtract(new TimeSpan(0, 0, 1));
                    string strTimer = countDownTimer.Minutes + UpdateManagerConstants.ColonSymbol + countDownTimer.Seconds;
                    frmAutomaticallyInstallUpdatesMsg.UpdateMessage(prodName, strTimer);
                    frmAutomaticallyInstallUpdatesMsg.TopLevel = true;
                    frmAutomaticallyInstallUpdatesMsg.Activate();
                    frmAutomaticallyInstallUpdatesMsg.Focus();
                    frmAutomaticallyInstallUpdatesMsg.BringToFront();
                    // ShowDialog blocks until the timer tick closes the form or the user closes
                    // it. The countdown and running-product checks all happen in
                    // dialogBoxTimer_Tick while this call waits.
                    frmAutomaticallyInstallUpdatesMsg.ShowDialog();
                    if (!frmAutomaticallyInstallUpdatesMsg.IsPostponed())
                    {
                        // A seconds value of 0 with the timer stopped means the tick handler ended
                        // the countdown itself. That handler zeroes the seconds before it closes
                        // the form.
                        if (!dialogBoxTimer.Enabled && countDownTimer.Seconds == 0)
                        {
                            if (requireDownloadList.Count > 0)
                            {
                                ProductExecutableList productExecutableList = new ProductExecutableList();

                                IList<ProductExecutableName> productExecutables = productExecutableList.GetProductExecutableName();
                                foreach (Update update in requireDownloadList)
                                {
                                    // At the end of the countdown, updates whose product is still
                                    // running are installed only if ending its process works.
                                    // Updates whose product is not running are installed directly.
                                    if (ProductController.CheckProductIsRunning(update.ProductId))
                                    {
                                        string executableName = null;
                                        foreach (ProductExecutableName productExecutable in productExecutables)
                                        {
                                            // No break after a match, so if several entries share
                                            // the ProductId, the last one wins.
                                            if (productExecutable.ProductId == update.ProductId)
                                            {
                                                executableName = productExecutable.ExecutableName;
                                            }
                                        }
                                        string reqExeName = null;
                                        if (executableName != null)
                                        {
                                            // GetProcessesByName takes a name without the
                                            // extension, so "app.exe" becomes "app". When no
                                            // executable is found, reqExeName stays null.
                                            string[] exeName = executableName.Split('.');
                                            if (exeName.Length > 0)
                                            {
                                                reqExeName = exeName[0];
                                                
                                            }
                                        }
                                        string runningProductName = ProductController.GetProductName(update.ProductId);
                                        if (CheckTaskKill(reqExeName))
                                        {
                                            Logger.DefaultInstance.TryLog(this, LogMessages.GetLogMessage(UpdateManagerConstants.ProcessKilled) + runningProductName);
                                            installInternalList.Add(update);
                                            Logger.DefaultInstance.TryLog(this, LogMessages.GetLogMessage(UpdateManagerConstants.DialogBoxCloseStatus));
                                        }
                                    }
                                    else
                                    {
                                        installInternalList.Add(update);
                                    }
                                }
                                Logger.DefaultInstance.TryLog(this, LogMessages.GetLogMessage(UpdateManagerConstants.InstallerThreadStart));
                                LaunchInstaller(installInternalList);
                            }
                            else
                            {
                                LaunchInstaller(internalTotalList);
                            }
                        }
                    }
                    else
                    {
                        // Postponed: nothing is installed now, and the process is complete.
                        Complete();
                    }
                }
                else
                {
                    LaunchInstaller(installInternalList);
                }
            }
            // Without automatic install, the installer and downloads are launched here. With
            // automatic install, this launch also needs downloadCompleted to be true.
            if (scheduleInformation.AutomaticallyInstallUpdates == false || scheduleInformation.AutomaticallyInstallUpdates == true && downloadCompleted == true)
            {
                LaunchInstaller(updatesRequiringDownload);
            }

        }

        /// <summary>
        /// Counts the automatic installation dialog down each second and closes it when no product is running any more.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void dialogBoxTimer_Tick(object sender, EventArgs e)
        {
            string prodName = string.Empty;
            IList<Update> installInternalList = new List<Update>();
            countDownTimer = countDownTimer.Subtract(new TimeSpan(0, 0, 1));
            string strTimer = countDownTimer.Minutes + UpdateManagerConstants.ColonSymbol + countDownTimer.Seconds;
            if (double.Parse(countDownTimer.Minutes + UpdateManagerConstants.ColonSymbol + countDownTimer.Seconds, System.Globalization.CultureInfo.InvariantCulture) > 1)
            {
                if (double.Parse(countDownTimer.Minutes + UpdateManagerConstants.ColonSymbol + countDownTimer.Seconds, System.Globalization.CultureInfo.InvariantCulture) % 1 == 0)
                {
                    FormAppKillDialog(requireDownloadList, out prodName, out installInternalList);
                    if (!string.IsNullOrEmpty(prodName))
                    {
                        // While any product is still running, the dialog only refreshes its text
                        // and the countdown continues.
                        frmAutomaticallyInstallUpdatesMsg.UpdateMessage(prodName, strTimer);
                        return;
                    }
                    else
                    {
                        // Subtracting the remaining seconds leaves Seconds at 0.
                        // StartUpdateProcess reads this after ShowDialog returns to decide that no
                        // product was left running.
                        int sec = countDownTimer.Seconds;
                        countDownTimer = countDownTimer.Subtract(new TimeSpan(0, 0, sec));
                        dialogBoxTimer.Enabled = false;
                        frmAutomaticallyInstallUpdatesMsg.Close();
                    }
                }
                else
                {
                    FormAppKillDialog(requireDownloadList, out prodName, out installInternalList);
                    if (!string.IsNullOrEmpty(prodName))
                    {
                        frmAutomaticallyInstallUpdatesMsg.UpdateMessage(prodName, strTimer);
                        return;
                    }
                    else
                    {
                        int sec = countDownTimer.Seconds;
                        countDownTimer = countDownTimer.Subtract(new TimeSpan(0, 0, sec));
                        dialogBoxTimer.Enabled = false;
                        frmAutomaticallyInstallUpdatesMsg.Close();
                    }
                }
            }
            else if (double.Parse(countDownTimer.Minutes + UpdateManagerConstants.ColonSymbol + countDownTimer.Seconds, System.Globalization.CultureInfo.InvariantCulture) > 0 && double.Parse(countDownTimer.Minutes + UpdateManagerConstants.ColonSymbol + countDownTimer.Seconds, System.Globalization.CultureInfo.InvariantCulture) <= 1)
            {
                FormAppKillDialog(requireDownloadList, out prodName, out installInternalList);
                if (!string.IsNullOrEmpty(prodName))
                {
                    frmAutomaticallyInstallUpdatesMsg.UpdateMessage(prodName, strTimer);
                    return;
                }
                else
                {
                    int sec = countDownTimer.Seconds;
                    countDownTimer = countDownTimer.Subtract(new TimeSpan(0, 0, sec));
                    dialogBoxTimer.Enabled = false;
                    frmAutomaticallyInstallUpdatesMsg.Close();
                }
            }
            else
            {
                // When the countdown has run out, the dialog is closed without zeroing the
                // seconds, so the caller's seconds check decides whether to go on.
                dialogBoxTimer.Enabled = false;
                frmAutomaticallyInstallUpdatesMsg.Close();

            }
        }

        /// <summary>
        /// Starts the one second countdown timer of the automatic installation dialog.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void setTimer()
        {
            // Ticks once a second. The handler is added each time setTimer runs.
            dialogBoxTimer.Interval = 1000;
            dialogBoxTimer.Tick += new EventHandler(dialogBoxTimer_Tick);
            dialogBoxTimer.Start();
        }

        /// <summary>
        /// Determines the download limit, starts the downloads and the installer thread.
        /// </summary>
        /// <param name="installerAppsList"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void LaunchInstaller(IList<Update> installerAppsList)
        {
            lock (_syncLock)
            {
                if (!_cancelled)
                {
                    // The speed is measured only when nothing is already waiting to install. When
                    // updates are ready to install, _maxDownloads keeps its current value, which
                    // is 1 from the constructor on the first run.
                    if (_queuedInstallations.Count == 0)
                    {
                        //Code: to calculate max download limit
                        Stream stream = null;
                        try
                        {
                            double[] networkSpeed = new double[5];
                            int index = 0;
                            int infinitySpeedUpdateNumber = 0;
                            int emptyReads = 0;
                            byte[] buffer = new byte[4096];
                            ICommunicationProvider communicationProvider = GetCommunicationProvider();
                            try
                            {
                                IHttpWebResponse webResponse = communicationProvider.GetWebResponse("UpdateManager/testPing.txt");
                                int size = 0;
                                double speed;
                                for (int iteration = 0; iteration < 5; iteration++)
                                {
                                    // If the first response is null, no sample is taken in any
                                    // iteration. All slots stay 0, the average is 0, and the limit
                                    // becomes 1.
                                    if (webResponse != null)
                                    {
                                        stream = webResponse.GetResponseStream();

                                        if (stream == null)
                                        {
                                            UpdateProcessManager.Logger.TryLog(this, LogMessages.GetLogMessage(UpdateManagerConstants.TestRequestStreamError));
                                        }
                                        else
                                        {
                                            DateTime start = DateTime.Now;
                                            try
                                            {
                                                size = stream.Read(buffer, 0, buffer.Length);
                                            }
                                            catch (Exception ex)
                                            {
                                                if (ex is IOException || ex is System.Net.WebException)
                                                    UpdateProcessManager.Logger.TryLog(this, LogMessages.GetLogMessage(UpdateManagerConstants.NetworkSpeedError) + DownloadManagerErrors.InsufficientDataForInternetDownload);

                                                UpdateProcessManager.Logger.TryLog(this, LogMessages.GetLogMessage(UpdateManagerConstants.NetworkUnstable), ex.Message);
                                            }
                                            DateTime end = DateTime.Now;
                                            if (size > 0)
                                            {
                                                // Bytes are turned into kilobytes per second: 4096
                                                // bytes read in 8 ms gives 4 * 1000 / 8 = 500, and 512
                                                // bytes in 8 ms give 62.5. A read that takes 0 ms
                                                // divides by zero and gives infinity.
                                                speed = Math.Round(size / 1024d * 1000 / (end - start).TotalMilliseconds, 6);
                                                // An infinite sample does not go into the speed
                                                // array. It is only counted, and GetMaxDownloads
                                                // treats three or more of them as a very fast link.
                                                if (double.IsInfinity(speed))
                                                {
                                                    infinitySpeedUpdateNumber++; //increases Infinity Count
                                                }
                                                else
                                                {
                                                    networkSpeed[index] = speed;
                                                    index++;

                                                }
                                            }
                                            else
                                            {
                                                // If "Size" (Bytes Read) is = 0, we need to collect some data ASAP
                                                //    Therefore, close the stream, close the webResponse, and restart the "iteration"
                                                stream.Close();
                                                // Both the stream and the response are closed before
                                                // a new response is requested, so each retry reads
                                                // from the start of a fresh test response.
                                                webResponse.Close();
                                                webResponse = communicationProvider.GetWebResponse("UpdateManager/testPing.txt");
                                                // A zero-byte read does not count as a sample. The
                                                // response is reopened and the same iteration runs
                                                // again, up to MaximumAttempts times in all; after
                                                // that an empty read leaves its slot at 0.
                                                if (++emptyReads <= UpdateManagerConstants.MaximumAttempts)
                                                {
                                                    iteration--; //do not increment iteration, run the test again
                                                }
                                            }
                                        }
                                    }
                                }
                                // Average() always runs over all five slots. Slots that got no
                                // sample stay 0 and pull the mean down. For example, samples 600,
                                // 600 and 600 with two infinities give 1800 / 5 = 360, which maps
                                // to 2 downloads, but the infinity count of 2 is below the
                                // threshold of 3.
                                _maxDownloads = GetMaxDownloads(networkSpeed.Average(), infinitySpeedUpdateNumber);

                            }
                            catch (Errors.WebErrorException)
                            {
                                // Any failure while measuring falls back to a single download at a
                                // time rather than aborting the process.
                                _maxDownloads = 1;
                            }
                            catch (Exception)
                            {
                                _maxDownloads = 1;
                            }
                        }
                        catch (Exception ex)
                        {
                            UpdateProcessManager.Logger.TryLog(this, LogMessages.GetLogMessage(UpdateManagerConstants.NetworkUnstable), ex.Message, ex.StackTrace);
                        }
                        finally
                        {
                            if (stream != null)
                            {
                                stream.Close();
                                stream = null;
                            }
                        }
                        //Code End: to calculate max download limit
                    }

                    // Starts at most _maxDownloads downloads now. The remaining downloaders stay
                    // queued and are started one by one from Downloader_Downloaded as earlier
                    // downloads finish. Example: a limit of 3 and 5 queued updates start 3 now and
                    // 2 later.
                    for (int i = 0; i < _maxDownloads && i < installerAppsList.Count; i++)
                    {
                        StartDownload(_queuedDownloads.Dequeue());

                    }
                }
                // The installer thread is started even after a cancel, so it can see _cancelled,
                // leave its loop and raise the final completed or cancelled event.
                StartInstallerThread();
            }

        }

        /// <summary>
        /// Collects the names of the running products of the given updates and the updates whose products are not running.
        /// </summary>
        /// <param name="updateList"></param>
        /// <param name="retPrdName"></param>
        /// <param name="installInternalList"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void FormAppKillDialog(IList<Update> updateList, out string retPrdName, out IList<Update> installInternalList)
        {
            string prodName = string.Empty;
            retPrdName = string.Empty;
            installInternalList = new List<Update>();

            bool prdRunningCheck;
            string prdName;
            // The static updateInstallingStatusFilled lets only the first call, across all instances, fill
            // updateInstallingStatus. Later calls only check the running state.
            if (false == updateInstallingStatusFilled)
            {
                foreach (Update update in updateList)
                {
                    if (!updateInstallingStatus.ContainsKey(update))
                        updateInstallingStatus.Add(update, false);
                }
            }

            foreach (Update update in updateList)
            {
                prdRunningCheck = ProductController.CheckProductIsRunning(update.ProductId);
                prdName = ProductController.GetProductName(update.ProductId);
                if (prdRunningCheck)
                {
                    // All products whose name contains "Update Manager" are shown under that
                    // single name. The Contains check below keeps the same name from being listed
                    // twice.
                    if (prdName.Contains("Update Manager"))
                        prdName = "Update Manager";
                    if (!prodName.Contains(prdName))
                    {
                        prodName = prodName + UpdateManagerConstants.CommaSpace + prdName;
                    }
                }
                else
                {
                    installInternalList.Add(update);
                }

            }

            if (updateInstallingStatus.Count > 0)
            {
                updateInstallingStatusFilled = true;
            }
            if (installInternalList.Count > 0)
            {
                foreach (Update installableUpdate in installInternalList)
                {
                    foreach (Update listedUpdate in updateList)
                    {
                        // Compared by reference: only the same Update instance is removed from the
                        // list.
                        if (listedUpdate == installableUpdate)
                        {
                            // Removes from the caller's list the updates whose product is not
                            // running. Because requireDownloadList is passed in, it shrinks on
                            // each call, and later timer ticks check only the products still
                            // running.
                            updateList.Remove(listedUpdate);
                            break;
                        }
                    }
                }
            }
            // Each product name was added with a separator in front of it. Substring(1) drops the
            // first character of the very first separator. An empty string stays empty.
            prodName = prodName != null && prodName.Length > 0 ? prodName.Substring(1) : prodName;
            retPrdName = prodName;

        }


        /// <summary>
        /// Ends the first running process with the given executable name.
        /// </summary>
        /// <returns>False if the process could not be ended, otherwise true.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool CheckTaskKill(string executableName)
        {
            bool terminateStatus = true;
            // An empty or null name matches no process, so nothing is ended and the result is
            // true.
            Process[] processes = Process.GetProcessesByName(executableName);
            for (int i = 0; i < processes.Length; i++)
            {
                Process process = processes[i];

                try
                {
                    process.Kill();
                    // Waits for the process to end, then gives it extra settling time before the
                    // install starts: 15 seconds for IcenProcess, 5 seconds for any other.
                    process.WaitForExit();
                    if (executableName == UpdateManagerConstants.IcenProcess)
                        Thread.Sleep(15000);
                    else
                        Thread.Sleep(5000);
                }
                catch (Win32Exception ex)
                {
                    Logger.DefaultInstance.TryLog(this, LogMessages.GetLogMessage(UpdateManagerConstants.TaskEndError) + executableName);
                    Logger.DefaultInstance.TryLog(this, ex);

                    terminateStatus = false;
                }
                catch (InvalidOperationException ex)
                {
                    Logger.DefaultInstance.TryLog(this, LogMessages.GetLogMessage(UpdateManagerConstants.TimeOutElapsed) + executableName);
                    Logger.DefaultInstance.TryLog(this, ex);
                    terminateStatus = false;
                }
                // Only the first matching process is ended. Other instances with the same name
                // keep running.
                break;
            }
            return terminateStatus;
        }


        /// <summary>
        /// Pauses all currently active downloads.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void PauseDownloads()
        {
            Thread thread = new Thread(PerformPause);
            thread.Name = "PauseProcess";
            thread.IsBackground = true;
            thread.Priority = ThreadPriority.Highest;
            thread.Start();
        }

        /// <summary>
        /// Resumes all currently paused downloads.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ResumeDownloads()
        {
            Thread thread = new Thread(PerformResume);
            thread.Name = "ResumeDownloads";
            thread.IsBackground = true;
            thread.Priority = ThreadPriority.Highest;
            thread.Start();
        }

        /// <summary>
        /// Cancels the update process.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Cancel()
        {
            // A second Cancel after completion throws. While a cancel is still running, further
            // calls do nothing.
            if (_cancelled == true)
            {
                throw new InvalidOperationException("The update process has already been cancelled.");
            }

            if (_cancelInProgress == false)
            {
                // Cancel, pause, resume and complete each run on their own high-priority
                // background thread, so the caller returns at once while event subscribers do
                // their work.
                Thread thread = new Thread(PerformCancel);
                thread.Name = "CancelUpdateProcess";
                thread.IsBackground = true;
                thread.Priority = ThreadPriority.Highest;
                thread.Start();
            }
        }

        /// <summary>
        /// Cancel from the product already running form.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void CancelFromProductRunningForm()
        {
            // Only flags the current installer. The queues and downloads are not touched here.
            if (_installer != null)
            {
                _installer.Cancel = true;
            }
        }

        /// <summary>
        /// Must be raised after everything else is complete on this controller.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Complete()
        {
            Thread thread = new Thread(PerformComplete);
            thread.Name = "CompleteUpdateProcess";
            thread.IsBackground = true;
            thread.Priority = ThreadPriority.Highest;
            thread.Start();
        }

        #endregion Public Methods

        #region Protected Methods

        /// <summary>
        /// Starts the installer thread.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void StartInstallerThread()
        {
            // The installer thread can start only once per controller. A second LaunchInstaller
            // throws here.
            if (_installerThread != null)
            {
                throw new InvalidOperationException("The installer thread is already running.");
            }

            _installerThread = new Thread(InstallUpdates);
            // Below-normal priority keeps installs from competing with the UI and download
            // threads.
            _installerThread.Priority = ThreadPriority.BelowNormal;
            _installerThread.IsBackground = true;
            _installerThread.Name = "Update Manager Update Install";
            _installerThread.Start();
        }

        /// <summary>
        /// Controls and installs updates from the download and install queues.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void InstallUpdates()
        {
            bool moreInstallingToDo = true;

            bool firstFailureDetected = false;
            DirectoryInfo di;
            while (moreInstallingToDo == true)
            {
                Update updateToInstall = null;
                if (_cancelled == true)
                {
                    break;
                }

                updateToInstall = GetNextUpdateToInstall();

                if (updateToInstall != null)
                {
                    UpdateScheduleInfo updateScheduleInfo = new UpdateScheduleInfo();
                    try
                    {
                        // With automatic install on, one failure does not stop the rest. The flag
                        // is cleared before each update. Without automatic install the flag stays
                        // set, and every update dequeued afterwards is skipped instead of
                        // installed.
                        if (firstFailureDetected && updateScheduleInfo.scheduleInfo.AutomaticallyInstallUpdates)
                        {
                            firstFailureDetected = false;
                        }
                        if (updateToInstall.Prerequisites != null)
                        {
                            foreach (Update prerequisite in updateToInstall.Prerequisites)
                            {
                                string ver = ProductController.GetInstalledProductVersion(prerequisite.ProductId);
                                System.Version installedVer = new System.Version(ver);
                                System.Version updateVer = new System.Version(prerequisite.UpdateVersion);

                                // The prerequisite's version is compared with the version
                                // installed now. If the installed version is still older, the
                                // prerequisite has not been applied, and the dependent update is
                                // recorded as failed and is not installed.
                                if (updateVer > installedVer)
                                {
                                    Logger.DefaultInstance.TryLog(null, UpdateManagerConstants.prerequisitesSatisfyError + updateToInstall.Name + UpdateManagerConstants.prerequisitesSatisfyErrorCont + prerequisite.Name);
                                    firstFailureDetected = true;
                                    _failedInstalls.Add(updateToInstall);
                                    FireEvent(UpdateProcessControllerEvent.UpdateInstalled, new UpdateStatusEventArgs(updateToInstall, false, (int)UpdateManagerErrors.FailedToInstallPrerequisiteError));
                                }
                                else
                                {
                                    // Even when the version check passes, a prerequisite that
                                    // failed to download or install in this session fails the
                                    // dependent update too.
                                    if (_failedInstalls.Contains(prerequisite) || _failedDownloads.Contains(prerequisite))
                                    {
                                        firstFailureDetected = true;
                                        _failedInstalls.Add(updateToInstall);
                                        FireEvent(UpdateProcessControllerEvent.UpdateInstalled, new UpdateStatusEventArgs(updateToInstall, false, (int)UpdateManagerErrors.FailedPrerequisiteError));
                                    }

                                }
                            }
                        }
                        if (!firstFailureDetected)
                        {
                            // An update for the update manager itself ends the install loop.
                            // Queued updates behind it stay in the queue, and _selfUpdate is kept
                            // for PerformComplete.
                            if (ProductTypes.UpdateManager == updateToInstall.Product)
                            {
                                moreInstallingToDo = false;
                                _selfUpdate = updateToInstall;
                                if (updateToInstall.RestartRequired)
                                {
                                    FireEvent(UpdateProcessControllerEvent.SelfUpdateInstallingRestartRequired, new UpdateEventArgs(updateToInstall));
                                    // Reads the static status that SelfUpdateRestartRequiredStatus
                                    // last stored. If that status is true, the self update is
                                    // installed now; otherwise the application is asked to exit.
                                    if (UpdateProcessController._restartStatus)
                                    {
                                        if (updateToInstall != null)
                                        {

                                            if (!InstallUpdate(updateToInstall))
                                            {
                                                firstFailureDetected = true;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        FireEvent(UpdateProcessControllerEvent.ExitRequired, new ExitRequiredEventArgs(true));
                                    }
                                }
                                else
                                {
                                    if (updateToInstall != null)
                                    {
                                        if (!InstallUpdate(updateToInstall))
                                        {
                                            firstFailureDetected = true;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                if (updateToInstall.RestartRequired)
                                {
                                    FireEvent(UpdateProcessControllerEvent.UpdateInstallingRestartRequired, new UpdateEventArgs(updateToInstall));
                                }
                                if (!InstallUpdate(updateToInstall))
                                {
                                    firstFailureDetected = true;
                                    _failedInstalls.Add(updateToInstall);
                                }
                                // Non-self updates keep the loop going whatever the result, so the
                                // next queued update is tried.
                                moreInstallingToDo = true;
                            }
                        }
                        else
                        {
                            _skippedInstalls.Add(updateToInstall);
                        }
                    }
                    finally
                    {
                        // History and server logs are written after every dequeued update,
                        // including ones skipped for failed prerequisites. The finally block makes
                        // sure this happens even when the install throws.
                        WriteInstallationHistory(updateScheduleInfo.scheduleInfo.AutomaticallyInstallUpdates);
                        WriteInstallationLogsOnServer(updateScheduleInfo.scheduleInfo.AutomaticallyInstallUpdates);
                    }
                }
                else
                {
                    bool anythingInQueues = false;
                    lock (_syncLock)
                    {
                        anythingInQueues = _queuedInstallations.Count != 0 || _activeDownloads.Count != 0 ||
                            _queuedDownloads.Count != 0;
                    }
                    // Downloads still running or queued can add installs later, so the loop keeps
                    // polling instead of finishing.
                    if (anythingInQueues == true)
                    {
                        moreInstallingToDo = true;
                        _selfUpdate = null;
                    }
                    else if (_lostConnection)
                    {
                        moreInstallingToDo = false;
                    }
                    else
                    {
                        try
                        {
                            moreInstallingToDo = QueryForMoreUpdates();
                        }
                        catch (ErrorException ex)
                        {
                            FireEvent(UpdateProcessControllerEvent.ErrorOccurred, new ErrorOccurredEventArgs(ex));

                            moreInstallingToDo = false;
                            firstFailureDetected = true;
                        }
                        catch (Exception ex)
                        {
                            UpdateProcessManager.Logger.TryLog(this, LogMessages.GetLogMessage("Unhandled exception occurred querying for updates."));
                            UpdateProcessManager.Logger.TryLog(this, ex);

                            FireEvent(UpdateProcessControllerEvent.ErrorOccurred,
                                new ErrorOccurredEventArgs(new ErrorException(UpdateManagerErrors
                                    .UnhandledExceptionUpdateProcessControllerInstallUpdates)));

                            moreInstallingToDo = false;
                            firstFailureDetected = true;
                        }
                    }
                    if (moreInstallingToDo == true)
                    {
                        // A short pause between polls so an empty or blocked queue does not spin
                        // the thread.
                        Thread.Sleep(200);
                    }
                }
            }
            // A cancel that found nothing to cancel still ends as completed. The cancelled event
            // is raised only when PerformCancel actually cancelled something or marked it
            // cancelled.
            if (_cancelled == false || _cancelled == true && _anythingCancelled == false)
            {
                // The result counts as failed if any install failed or any download failed.
                FireEvent(UpdateProcessControllerEvent.UpdateProcessCompleted, new UpdateProcessCompletedEventArgs(firstFailureDetected || _failedDownloads.Count != 0));
            }
            else
            {
                FireEvent(UpdateProcessControllerEvent.UpdateProcessCancelled, EventArgs.Empty);
            }

            // The local directories of updates that failed to install are removed. The read-only
            // attribute is cleared on the top directory only before the recursive delete. A
            // failure to delete is logged and does not stop the loop over the other updates.
            foreach (Update failedUpdate in _failedInstalls)
            {
                try
                {
                    if (Directory.Exists(failedUpdate.LocalDirectory))
                    {
                        di = new DirectoryInfo(failedUpdate.LocalDirectory);
                        di.Attributes = di.Attributes & ~FileAttributes.ReadOnly;
                        di.Delete(true);
                        di = null;
                    }
                }
                catch (Exception ex)
                {
                    Logger.DefaultInstance.TryLog(this, LogMessages.GetLogMessage("Inside InstallUpdates () : Failed to Deleted Product : ") + failedUpdate.Name);
                    Logger.DefaultInstance.TryLog(this, ex);
                }
            }
        }

        /// <summary>
        /// WriteInstallationHistory()
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void WriteInstallationHistory(bool autoInstall)
        {
            if (_installer != null)
            {
                _installer.WriteInstallationHistory(autoInstall);
            }
        }

        /// <summary>
        /// WriteInstallationLogsOnServer()
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void WriteInstallationLogsOnServer(bool autoInstall)
        {
            if (_installer != null)
            {
                _installer.WriteInstallationLogsOnServer(autoInstall);
            }
        }
        /// <summary>
        /// Attempts to install the specified update.
        /// </summary>
        /// <param name="updateToInstall">Update to install.</param>
        /// <returns>True if installed successfully, otherwise false.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual bool InstallUpdate(Update updateToInstall)
        {
            // Each update gets its own installer, which replaces the previous one in _installer.
            _installer = GetInstaller(updateToInstall);
            try
            {
                _installer.ProductCloseRequired += Installer_ProductCloseRequired;
                _installer.ProductRunningDialogCloseRequired += Installer_ProductRunningDialogCloseRequired;
                _installer.RestartRequired += Installer_RestartRequired;
                bool success = false;
                bool installCancelled = false;

                if (ProductTypes.UpdateManager == updateToInstall.Product &&
                    UpdateType.updateSelf == updateToInstall.Type)
                {
                    FireEvent(UpdateProcessControllerEvent.UpdateInstalling, new UpdateEventArgs(updateToInstall));

                    // The current process id is passed to the self-update installer.
                    success = _installer.StartSelfUpdate(Process.GetCurrentProcess().Id);
                    // The version to be installed is read even when the self update fails.
                    updateToInstall.VersionToBeInstalled =_installer.GetProductVersion();
                    if (success)
                    {
                        updateToInstall.UpdateResult = UpdateResult.Success;
                        if (!updateToInstall.RestartRequired)
                            FireEvent(UpdateProcessControllerEvent.SelfUpdateInstalling, new UpdateEventArgs(updateToInstall));

                        // A successful self update always asks the application to exit, with a
                        // success value of true.
                        FireEvent(UpdateProcessControllerEvent.ExitRequired, new ExitRequiredEventArgs(success));
                    }
                    else
                    {
                        // int.MinValue is the error number reported for a failed self update.
                        FireEvent(UpdateProcessControllerEvent.UpdateInstalled, new UpdateStatusEventArgs(updateToInstall, success, int.MinValue));
                    }
                }
                else
                {
                    FireEvent(UpdateProcessControllerEvent.UpdateInstalling, new UpdateEventArgs(updateToInstall));

                    UpdateResult result = _installer.InstallUpdate();

                    int errorToPass = 0;
                    if (ProductTypes.UpdateManager == updateToInstall.Product)
                    {
                        if (result == UpdateResult.Success)
                        {
                            success = true;
                            errorToPass = 0;
                        }
                        else
                        {
                            errorToPass = (int)result;
                        }
                    }
                    else
                    {
                        if (result == UpdateResult.Success)
                        {
                            success = true;
                            errorToPass = 0;
                        }
                        else if (UpdateResult.Cancelled == result)
                        {
                            // A cancelled result is treated as the user cancelling at the install
                            // step. The whole process is cancelled, and success is reported as
                            // true, so the update is not added to the failed installs.
                            PerformCancel();
                            success = true;
                            installCancelled = true;
                        }
                        else
                        {
                            success = false;
                            errorToPass = (int)result;
                        }
                    }

                    if (installCancelled == true)
                    {
                        FireEvent(UpdateProcessControllerEvent.UpdateInstallCancelled, new UpdateEventArgs(updateToInstall));
                    }
                    else
                    {
                        FireEvent(UpdateProcessControllerEvent.UpdateInstalled, new UpdateStatusEventArgs(updateToInstall, success, errorToPass));
                    }
                }
                return success;
            }
            catch (Exception ex)
            {
                UpdateProcessManager.Logger.TryLog(this, LogMessages.GetLogMessage("Inside InstallUpdate () : MDILauncher Hence Failed to Install the Product : ") + updateToInstall.Name);
                UpdateProcessManager.Logger.TryLog(this, ex);

                ErrorException ee = ex as ErrorException;
                if (ee == null)
                {
                    // Exceptions that are not ErrorException are wrapped, so subscribers always
                    // get an error number.
                    ee = new ErrorException(UpdateManagerErrors.FailedToInstallUpdateErrorInternetConnectivity, ex);
                }

                FireEvent(UpdateProcessControllerEvent.UpdateInstalled, new UpdateStatusEventArgs(updateToInstall, false, ee.ErrorNumber));

                return false;
            }
            finally
            {
                // The installer handlers are unsubscribed whatever the result. The installer stays
                // in _installer so that WriteInstallationHistory and CancelFromProductRunningForm
                // can still reach it.
                if (_installer != null)
                {
                    _installer.ProductCloseRequired -= Installer_ProductCloseRequired;
                    _installer.ProductRunningDialogCloseRequired -= Installer_ProductRunningDialogCloseRequired;
                    _installer.RestartRequired -= Installer_RestartRequired;
                }
            }
        }


        /// <summary>
        /// Records whether the application is to be exited for a self update that requires a restart.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SelfUpdateRestartRequiredStatus(object sender, SelfUpdateRestartRequiredStatusEventArgs e)
        {
            // Stored in a static field, so the value is shared by all controllers and read later
            // by InstallUpdates.
            if (e.ForceExit == true)
            {
                _restartStatus = true;
            }
            else
            {
                _restartStatus = false;
            }
        }

        /// <summary>
        /// This event handler is raised before installing a product update that requires the product itself be closed.
        /// Check to see if cancel has been set, and if so, cancel the process if able.  If not able to cancel, set the
        /// Continue property to true so the process continues.  The Message property may contain a message to display
        /// to the user before the product is closed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void Installer_ProductCloseRequired(object sender, ProductCloseRequiredEventArgs e)
        {
            FireEvent(UpdateProcessControllerEvent.ProductCloseRequired, e);
        }

        /// <summary>
        /// This event handler is raised before installing a product update and the product itself is running.
        /// Check to see if cancel has been set, and if so, cancel the process if able.  If not able to cancel, set the
        /// Continue property to true so the process continues.  The OpenedItemForCloseRequest property lists the items
        /// that are open and should be closed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void Installer_ProductRunningDialogCloseRequired(object sender, System.EventArgs e)
        {
            FireEvent(UpdateProcessControllerEvent.ProductRunningDialogCloseRequired, e);
        }


        /// <summary>
        /// Passes a restart required event on.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void Installer_RestartRequired(object sender, System.EventArgs e)
        {
            FireEvent(UpdateProcessControllerEvent.RestartRequired, e);
        }

        /// <summary>
        /// Returns the next update to install, or null if there aren't any updates to install.
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual Update GetNextUpdateToInstall()
        {
            lock (_syncLock)
            {
                bool moveForNext = false;
                try
                {
                    if (_queuedInstallations != null)
                    {
                        // The queue is turned at most Count times. An update whose prerequisite is
                        // still queued for install, downloading or waiting to download is moved to
                        // the back. The first update with no pending prerequisite is returned.
                        // Example: [B needs A, A] moves B behind A and returns A.
                        for (int i = 0; i < _queuedInstallations.Count; i++)
                        {
                            // Peek always looks at the current head. The Dequeue/Enqueue below
                            // rotates the queue, so each pass looks at a different update.
                            Update update = _queuedInstallations.Peek();
                            bool prerequisitePending = false;
                            if (update != null)
                            {
                                // PrerequisitesId is enumerated without a null check. An update
                                // whose PrerequisitesId is null throws here, and the catch below
                                // then logs it and returns null for this call.
                                foreach (var prerequisitesId in update.PrerequisitesId)
                                {
                                    if (prerequisitesId != null)
                                    {
                                        foreach (Update updateQueuedInstallation in _queuedInstallations)
                                        {
                                            Logger.DefaultInstance.TryLog(null, LogMessages.GetLogMessage("Inside GetNextUpdateToInstall _queuedInstallations : ") + prerequisitesId);

                                            if (updateQueuedInstallation != null)
                                            {
                                                if (prerequisitesId == updateQueuedInstallation.UpdateId)
                                                {
                                                    Logger.DefaultInstance.TryLog(null, LogMessages.GetLogMessage("Inside GetNextUpdateToInstall _queuedInstallations prerequisitesId : ") + prerequisitesId);
                                                    prerequisitePending = true;
                                                    break;
                                                }
                                            }
                                        }
                                        if (prerequisitePending)
                                        {
                                            break;
                                        }
                                        if (_activeDownloads != null)
                                        {
                                            foreach (var activeDownload in _activeDownloads)
                                            {
                                                Logger.DefaultInstance.TryLog(null, LogMessages.GetLogMessage("Inside GetNextUpdateToInstall _activeDownloads slab : ") + prerequisitesId);

                                                if (activeDownload != null)
                                                {
                                                    // Prerequisites are matched by UpdateId, not by
                                                    // reference, so an update counts as pending when any
                                                    // active downloader carries the same id.
                                                    if (prerequisitesId == activeDownload.Update.UpdateId)
                                                    {
                                                        Logger.DefaultInstance.TryLog(null, LogMessages.GetLogMessage("Inside GetNextUpdateToInstall _activeDownloads prerequisitesId : ") + prerequisitesId);
                                                        prerequisitePending = true;
                                                        break;
                                                    }
                                                }
                                            }
                                        }
                                        if (prerequisitePending)
                                        {
                                            break;
                                        }
                                        if (_queuedDownloads != null)
                                        {
                                            foreach (var queuedDownload in _queuedDownloads)
                                            {
                                                Logger.DefaultInstance.TryLog(null, LogMessages.GetLogMessage("Inside GetNextUpdateToInstall _queuedDownloads 1 : ") + prerequisitesId);
                                                if (queuedDownload != null)
                                                {
                                                    if (prerequisitesId == queuedDownload.Update.UpdateId)
                                                    {
                                                        Logger.DefaultInstance.TryLog(null, LogMessages.GetLogMessage("Inside GetNextUpdateToInstall _queuedDownloads prerequisitesId : ") + prerequisitesId);
                                                        prerequisitePending = true;
                                                        break;
                                                    }
                                                }
                                            }
                                        }
                                        if (prerequisitePending)
                                        {
                                            break;
                                        }

                                    }
                                }
                            }

                            if (prerequisitePending)
                            {
                                _queuedInstallations.Dequeue();
                                _queuedInstallations.Enqueue(update);
                            }
                            else if (_queuedInstallations != null && _queuedInstallations.Count > 0)
                            {
                                moveForNext = true;
                                break;
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.DefaultInstance.TryLog(null, "Inside Get next update to install");

                    Logger.DefaultInstance.TryLog(null, e);
                }
                // Returns null when every queued update is still waiting on a prerequisite. The
                // installer loop then sees the queues as non-empty and polls again after 200 ms.
                if (moveForNext)
                {
                    return _queuedInstallations.Dequeue();
                }
                return null;

            }
        }

        #endregion Protected Methods

        #region Public Methods
        /// <summary>
        /// Gets the server responses and sets teh number of max downloads to a value, based on a formula
        /// </summary>
        /// <param name="averageInternetSpeed">Average speed of server responses</param>
        /// <param name="infinityCount">the number of infinity speeds</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetMaxDownloads(double averageInternetSpeed, int infinityCount)
        {
            // Maps the average speed in KB/s to a download limit: 56 or less gives 1, 512 or less
            // gives 2, 1048576 or less gives 3, and anything above gives 4. Three or more infinite
            // samples give 4 whatever the average is. Example: an average of 300 gives 2.
            int maxDownValue = 3;
            if (infinityCount >= 3)
            {
                maxDownValue = 4;
            }
            else if (averageInternetSpeed <= 56)
            {
                UpdateProcessManager.Logger.TryLog(this, LogMessages.GetLogMessage("Setting Max Downloads to 1 due to internet avg speed."));
                maxDownValue = 1;
            }
            else if (averageInternetSpeed <= 512)
            {
                UpdateProcessManager.Logger.TryLog(this, LogMessages.GetLogMessage("Setting Max Downloads to 2 due to internet avg speed."));
                maxDownValue = 2;
            }
            else if (averageInternetSpeed <= 1048576)
            {
                UpdateProcessManager.Logger.TryLog(this, LogMessages.GetLogMessage("Setting Max Downloads to 3 due to internet avg speed."));
                maxDownValue = 3;
            }
            else
            {
                UpdateProcessManager.Logger.TryLog(this, LogMessages.GetLogMessage("Setting Max Downloads to 4 due to internet avg speed."));
                maxDownValue = 4;
            }
            return maxDownValue;
        }
        #endregion

        #region Protected Methods

        /// <summary>
        /// Starts an update download.
        /// </summary>
        /// <param name="downloader">Downloader to start.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void StartDownload(IUpdateDownloader downloader)
        {
            lock (_syncLock)
            {
                if (downloader == null)
                {
                    throw new ArgumentNullException("downloader");
                }
                //Subscribe to events
                downloader.Downloading += Downloader_Downloading;
                downloader.Downloaded += Downloader_Downloaded;
                downloader.DownloadPaused += Downloader_DownloadPaused;
                downloader.DownloadProgressUpdated += Downloader_DownloadProgressUpdated;
                downloader.DownloadRateUpdated += Downloader_DownloadRateUpdated;
                downloader.DownloadResumed += Downloader_DownloadResumed;
                downloader.ErrorOccurred += Downloader_ErrorOccurred;
                downloader.DownloadSizeCalculated += Downloader_DownloadSizeCalculated;

                // Added before the download starts so prerequisite checks and pause see it at
                // once.
                _activeDownloads.Add(downloader);
                //start the download
                downloader.StartDownload(_downloadsPaused);
            }
        }
        #endregion Protected Methods

        #region Protected Events

        /// <summary>
        /// Handles as download being resumed.  For internal/protected use only.
        /// </summary>
        /// <param name="sender">Object raising the event.</param>
        /// <param name="e">Event arguments.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void Downloader_DownloadResumed(object sender, UpdateEventArgs e)
        {
            FireEvent(UpdateProcessControllerEvent.UpdateDownloadResumed, e);
        }

        /// <summary>
        /// Handles a change in download rate by adding up all download rates.  For internal/protected use only.
        /// </summary>
        /// <param name="sender">Object raising the event.</param>
        /// <param name="e">Event arguments.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void Downloader_DownloadRateUpdated(object sender, UpdateDownloadRateUpdatedEventArgs e)
        {
            double previousRate;

            lock (_syncLock)
            {
                if (_downloadRates.ContainsKey(e.Update))
                {
                    previousRate = _downloadRates[e.Update];
                    _downloadRates[e.Update] = e.DownloadRate;
                }
                else
                {
                    previousRate = 0;
                    _downloadRates.Add(e.Update, e.DownloadRate);
                }

                // The total is corrected by the difference for this update only. Example: a total
                // of 250 with this update going from 100 to 150 becomes 300.
                _currentDownloadRate -= previousRate;
                _currentDownloadRate += e.DownloadRate;
            }
            FireEvent(UpdateProcessControllerEvent.DownloadRateUpdated, new DownloadRateUpdatedEventArgs(_currentDownloadRate));
        }

        /// <summary>
        /// Handles a change in download progress.  For internal/protected use only.
        /// </summary>
        /// <param name="sender">Object raising the event.</param>
        /// <param name="e">Event arguments.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void Downloader_DownloadProgressUpdated(object sender, UpdateDownloadProgressUpdatedEventArgs e)
        {
            FireEvent(UpdateProcessControllerEvent.UpdateDownloadProgressUpdated, e);
        }

        /// <summary>
        /// Passes a download paused event.  For internal/protected use only.
        /// </summary>
        /// <param name="sender">Object raising the event.</param>
        /// <param name="e">Event arguments.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void Downloader_DownloadPaused(object sender, UpdateEventArgs e)
        {
            FireEvent(UpdateProcessControllerEvent.UpdateDownloadPaused, e);
        }



        /// <summary>
        /// Handles a completed download.  For internal/protected use only.
        /// </summary>
        /// <param name="sender">Object raising the event.</param>
        /// <param name="e">Event arguments.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void Downloader_Downloaded(object sender, UpdateStatusEventArgs e)
        {
            // Handlers are removed before any state check, so a downloader never reports twice.
            IUpdateDownloader downloader = sender as IUpdateDownloader;

            //Unsubscribe from the events to avoid memory leaks.
            downloader.Downloading -= Downloader_Downloading;
            downloader.Downloaded -= Downloader_Downloaded;
            downloader.DownloadPaused -= Downloader_DownloadPaused;
            downloader.DownloadProgressUpdated -= Downloader_DownloadProgressUpdated;
            downloader.DownloadRateUpdated -= Downloader_DownloadRateUpdated;
            downloader.DownloadResumed -= Downloader_DownloadResumed;
            downloader.ErrorOccurred -= Downloader_ErrorOccurred;
            downloader.DownloadSizeCalculated -= Downloader_DownloadSizeCalculated;
            if (_cancelled == false)
            {
                if (_cancelInProgress == true)
                {
                    // During a cancel, the downloader is left in _activeDownloads and its rate
                    // stays in the total. PerformCancel is already handling it.
                    return; // Already cancelled.  Avoid errors when closing final download form.
                }
                double downloadRate;
                bool recordFailure = false;
                lock (_syncLock)
                {
                    _activeDownloads.Remove(downloader);
                    if (_downloadRates.ContainsKey(e.Update))
                    {
                        downloadRate = _downloadRates[e.Update];
                        _currentDownloadRate -= downloadRate;
                        _downloadRates.Remove(e.Update);
                    }
                    FireEvent(UpdateProcessControllerEvent.DownloadRateUpdated, new DownloadRateUpdatedEventArgs(_currentDownloadRate));
                    FireEvent(UpdateProcessControllerEvent.UpdateDownloaded, e);
                    // Starting the next queued download here keeps the number of running downloads
                    // at the limit. After a lost connection, nothing new is started.
                    if (_queuedDownloads.Count != 0 && _lostConnection == false)
                    {
                        StartDownload(_queuedDownloads.Dequeue());
                    }
                    // Only a successful download moves on to install. A failure is recorded, which
                    // blocks updates that need it as a prerequisite, and it is reported to the
                    // server when the product name is known, once the lock is released: the
                    // other downloads need the lock to go on and free their connections.
                    if (e.Success == true && _cancelInProgress == false && _cancelled == false)
                    {
                        _queuedInstallations.Enqueue(e.Update);

                    }
                    else
                    {
                        UpdateProcessManager.Logger.TryLog(this, "Failed to download the product : " + e.Update.Name);
                        _failedDownloads.Add(e.Update);
                        recordFailure = true;
                    }
                }
                if (recordFailure)
                {
                    UpdateManagerInstallationLogs installationLogs = new UpdateManagerInstallationLogs();
                    if (installationLogs != null)
                    {
                        string prodName = string.Empty;
                        try
                        {
                            prodName = ProductController.GetProductName(e.Update.ProductId);
                            if (!string.IsNullOrEmpty(prodName))
                            {
                                installationLogs.WriteInstallationLogsOnServer(e.Update, prodName, false, false, true);
                            }
                        }
                        catch (Exception ex)
                        {
                            UpdateProcessManager.Logger.TryLog(this, ex.Message);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handles a download beginning.  For internal/protected use only.
        /// </summary>
        /// <param name="sender">Object raising the event.</param>
        /// <param name="e">Event arguments.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void Downloader_Downloading(object sender, UpdateEventArgs e)
        {
            FireEvent(UpdateProcessControllerEvent.UpdateDownloading, e);
        }

        /// <summary>
        /// Handles a download error; on a lost connection the queued downloads are failed once.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void Downloader_ErrorOccurred(object sender, ErrorOccurredEventArgs e)
        {
            bool firstError = false;
            bool raiseEvent = false;
            // If we've cancelled, do nothing else.
            if (_cancelInProgress || _cancelled)
            {
                firstError = false;
                raiseEvent = false;
            }
            //if we lose our connection, empty out the queue (only do this once)
            else if (e.Error.ErrorNumber == (int)UpdateManagerErrors.WebErrorExceptionThrown ||
                e.Error.ErrorNumber == (int)MinderUpdateErrors.UpdateNoDataRecieved ||
                e.Error.ErrorNumber == (int)MinderUpdateErrors.UpdateDownloadTimeOut ||
                e.Error.ErrorNumber == (int)MinderUpdateErrors.FailedToReceiveExecutableFileSizeError ||
                e.Error.ErrorNumber == (int)MinderUpdateErrors.UpdateConnectionCancelled ||
                e.Error.ErrorNumber == (int)MinderUpdateErrors.UpdateFileNotExistError)
            {
                UpdateProcessManager.Logger.TryLog(this,  "Error code threw while connection lost : " + e.Error.ErrorNumber);
                if (!_lostConnection)
                {
                    firstError = true; //lost connection has occurred for the first time
                    _lostConnection = true;
                    raiseEvent = true;
                }
                else
                {
                    firstError = false;
                    raiseEvent = false;
                }
            }
            else
            {
                raiseEvent = true;
            }

            // Need to handle the downloads that we've lost connection on, then raise the event once.
            if (firstError == true && !_cancelInProgress && !_cancelled)
            {
                lock (_syncLock)
                {
                    while (_queuedDownloads.Count > 0)
                    {
                        IUpdateDownloader downloader = _queuedDownloads.Dequeue();
                        FireEvent(UpdateProcessControllerEvent.UpdateDownloaded, new UpdateStatusEventArgs(downloader.Update, false, e.Error.ErrorNumber));
                        _failedDownloads.Add(downloader.Update);
                    }
                }
            }

            if (raiseEvent == true)
            {
                FireEvent(UpdateProcessControllerEvent.ErrorOccurred, e);
            }
        }

        /// <summary>
        /// Pauses the downloads on system standby and resumes them when the system resumes.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void SystemEvents_PowerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
            //If we're going into suspend mode, pause downloads for this application.
            if (e.Mode == PowerModes.Suspend)
            {
                lock (_syncLock)
                {
                    // Only downloads that were running get paused by standby. If the user had
                    // already paused them, the resume does not restart them.
                    if (!_downloadsPaused)
                    {
                        UpdateProcessManager.Logger.TryLog(this, UpdateManagerConstants.PausingUpdateDownload);
                        PerformPause();
                        _downloadsPausedBySystemStandby = true;
                    }
                    else
                    {
                        _downloadsPausedBySystemStandby = false;
                    }
                }
            }
            //Otherwise, if we're going into resume mode, and we paused our downloads, resume now.
            else if (e.Mode == PowerModes.Resume)
            {
                lock (_syncLock)
                {
                    if (_downloadsPausedBySystemStandby)
                    {
                        UpdateProcessManager.Logger.TryLog(this, UpdateManagerConstants.ResumingUpdateDownload);

                        ICommunicationProvider communicationProvider = GetCommunicationProvider();

                        if (communicationProvider.ConnectedToInternet)
                        {
                            PerformResume();
                            _downloadsPausedBySystemStandby = false;
                        }
                        else
                        {
                            // Retries the connection check up to MaximumAttempts times, waiting
                            // TimeDelay between tries. This runs inside the lock, so other locked
                            // work waits until it is done.
                            for (int attempt = 1; attempt <= UpdateManagerConstants.MaximumAttempts && _downloadsPausedBySystemStandby; attempt++)
                            {
                                Thread.Sleep(UpdateManagerConstants.TimeDelay);
                                if (communicationProvider.ConnectedToInternet)
                                {
                                    PerformResume();
                                    _downloadsPausedBySystemStandby = false;
                                }
                            }
                            // Only when downloads were active and no connection came back are
                            // subscribers told. The standby flag is always cleared afterwards.
                            if (_downloadsPausedBySystemStandby && _activeDownloads.Count != 0)
                            {
                                UpdateProcessManager.Logger.TryLog(this, UpdateManagerConstants.NoConnectionWhileResume);
                                FireEvent(UpdateProcessControllerEvent.NoConnectionOnResumeFromSystemStandby, EventArgs.Empty);
                            }
                            _downloadsPausedBySystemStandby = false;
                        }
                    }
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void Downloader_DownloadSizeCalculated(object sender, DownloadSizeCalculatedEventArgs e)
        {
            lock (_syncLock)
            {
                // Reports this download's size together with the running total of all queued
                // updates.
                FireEvent(UpdateProcessControllerEvent.DownloadSizeCalculated, new DownloadSizeCalculatedEventArgs(e.DownloadSize, totSize));
            }
        }

        #endregion Protected Events

        #region Protected Methods

        /// <summary>
        /// Creates a downloader to handle downloading the specified update.
        /// </summary>
        /// <param name="update">Update requiring download.</param>
        /// <returns>The downloader to use to download the specified update.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual IUpdateDownloader CreateDownloader(Update update)
        {
            if (update == null)
            {
                throw new ArgumentNullException("update");
            }

            return new UpdateDownloader(update);
        }

        /// <summary>
        /// Gets the specified installer.
        /// </summary>
        /// <param name="update">Update to get an installer for.</param>
        /// <returns>The installer for the specified update.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual IUpdateProcessInstaller GetInstaller(Update update)
        {
            if (update == null)
            {
                throw new ArgumentNullException("update");
            }

            return new UpdateProcessInstaller(update);
        }

        /// <summary>
        /// Gets the communication provider.
        /// </summary>
        /// <returns>the communication provider.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private ICommunicationProvider GetCommunicationProvider()
        {

            return new CommunicationProvider();

        }

        /// <summary>
        /// Performs the final code.  This is kicked off in a thread in case actions are performed
        /// in Finished and other events that take awhile to complete - do not want to block our
        /// processing thread.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void PerformComplete()
        {
            //If the "Self-update" update needed to be run, start it now.
            if (_selfUpdate != null && _selfUpdate.UpdateResult == UpdateResult.Success)
            {
                // Only updateSelfDownload updates finish here. updateSelf updates were already
                // installed by InstallUpdate.
                if (UpdateType.updateSelfDownload == _selfUpdate.Type)
                {
                    IUpdateProcessInstaller selfUpdateInstaller = GetInstaller(_selfUpdate);
                    selfUpdateInstaller.OnSelfUpdateCompleted(Path.Combine(_selfUpdate.PrimaryFile.Location, _selfUpdate.PrimaryFile.FileName), Process.GetCurrentProcess().Id);
                    FireEvent(UpdateProcessControllerEvent.ExitRequired, new ExitRequiredEventArgs(false));
                }
            }
            //No "Self-update" update; Update Manager notification.
            else
            {
                FireEvent(UpdateProcessControllerEvent.Finished, EventArgs.Empty);
            }

            //Not needed, but in case we miss somewhere
            SystemEvents.PowerModeChanged -= SystemEvents_PowerModeChanged;
        }

        /// <summary>
        /// Performs the final cancel code.  This is kicked off in a thread in case actions are performed
        /// in Cancelled and other events that take awhile to complete - do not want to block our
        /// processing thread.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void PerformCancel()
        {
            // Set before taking the lock, so a download finishing meanwhile returns early in
            // Downloader_Downloaded instead of starting another download.
            _cancelInProgress = true;
            lock (_syncLock)
            {
                List<IUpdateDownloader> allDownloads = new List<IUpdateDownloader>();
                allDownloads.AddRange(_activeDownloads);
                allDownloads.AddRange(_queuedDownloads);

                foreach (IUpdateDownloader downloader in allDownloads)
                {
                    try
                    {
                        downloader.Cancel();
                        FireEvent(UpdateProcessControllerEvent.UpdateDownloadCancelled, new UpdateEventArgs(downloader.Update));
                    }
                    catch (ErrorException ee)
                    {
                        // A downloader that fails to cancel is reported as a failed download
                        // instead of a cancelled one.
                        FireEvent(UpdateProcessControllerEvent.UpdateDownloaded, new UpdateStatusEventArgs(downloader.Update, false, ee.ErrorNumber));
                    }
                    _anythingCancelled = true;
                }

                int count = _queuedInstallations.Count;
                while (_queuedInstallations.Count > 0)
                {
                    Update updateToInstall = _queuedInstallations.Dequeue();
                    FireEvent(UpdateProcessControllerEvent.UpdateInstallCancelled, new UpdateEventArgs(updateToInstall));
                    _anythingCancelled = true;
                }

                _cancelled = true;

                // Even with nothing left to cancel, the process counts as cancelled, so
                // InstallUpdates raises the cancelled event rather than the completed one.
                if (allDownloads.Count == 0 && count == 0)
                {
                    _anythingCancelled = true;
                }
            }
        }

        /// <summary>
        /// Performs the final pause code.  This is kicked off in a thread in case actions are performed
        /// in PerformPause and other events that take awhile to complete - do not want to block our
        /// processing thread.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void PerformPause()
        {
            lock (_syncLock)
            {
                // Set first so that downloads started later by StartDownload begin paused as well.
                _downloadsPaused = true;
                foreach (IUpdateDownloader downloader in _activeDownloads)
                {
                    downloader.Pause();
                }
                // A rate of 0 is reported right away while paused, since the paused downloaders
                // may not report it themselves.
                FireEvent(UpdateProcessControllerEvent.DownloadRateUpdated, new DownloadRateUpdatedEventArgs(0));
            }
        }

        /// <summary>
        /// Performs the final resume code.  This is kicked off in a thread in case actions are performed
        /// in PerformResume and other events that take awhile to complete - do not want to block our
        /// processing thread.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void PerformResume()
        {
            lock (_syncLock)
            {
                _downloadsPaused = false;
                foreach (IUpdateDownloader downloader in _activeDownloads)
                {
                    downloader.Resume();
                }
            }
        }

        /// <summary>
        /// Queries for more updates and adds them to the queues.
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual bool QueryForMoreUpdates()
        {
            if (_updateQuery != null)
            {
                QueryResults results = _updateQuery.QueryForUpdates();
                IList<Update> updatesRequiringDownload = results.UpdatesRequiringDownload;
                IList<Update> updatesReadyToInstall = results.UpdatesReadyToInstall;

                bool needToStartInstaller = false;
                bool anyInstallationFound = false;
                if (updatesRequiringDownload.Count > 0)
                {
                    List<Update> updatesNotFailed = new List<Update>();

                    lock (_syncLock)
                    {
                        foreach (Update update in updatesRequiringDownload)
                        {
                            // Updates that already failed, or were skipped after a failure, in this
                            // session are not queued again, so a repeated query cannot loop on the
                            // same failure.
                            if (!_failedDownloads.Contains(update) && !_failedInstalls.Contains(update) && !_skippedInstalls.Contains(update))
                            {
                                updatesNotFailed.Add(update);

                                totSize += update.Size;

                                IUpdateDownloader downloader = CreateDownloader(update);
                                _queuedDownloads.Enqueue(downloader);
                            }
                        }
                    }
                    if (updatesNotFailed.Count > 0)
                    {
                        lock (_syncLock)
                        {
                            if (!_cancelled)
                            {
                                FireEvent(UpdateProcessControllerEvent.DownloadListPopulated, new UpdateListPopulatedEventArgs(updatesNotFailed));
                                FireEvent(UpdateProcessControllerEvent.DownloadSizeCalculated, new DownloadSizeCalculatedEventArgs(0, totSize));
                                // Starts at most _maxDownloads of the newly queued downloads. The
                                // rest start as earlier ones finish.
                                for (int i = 0; i < _maxDownloads && i < updatesNotFailed.Count; i++)
                                {
                                    StartDownload(_queuedDownloads.Dequeue());
                                }
                                needToStartInstaller = true;

                            }
                        }
                    }
                }

                if (updatesReadyToInstall.Count > 0)
                {
                    //Create a list to easily add to our queue.
                    List<Update> updatesNotFailed = new List<Update>();
                    foreach (Update update in updatesReadyToInstall)
                    {
                        if (!_failedDownloads.Contains(update) && !_failedInstalls.Contains(update) && !_skippedInstalls.Contains(update))
                        {
                            updatesNotFailed.Add(update);
                        }
                    }

                    if (updatesNotFailed.Count > 0)
                    {
                        lock (_syncLock)
                        {
                            if (!_cancelled)
                            {
                                FireEvent(UpdateProcessControllerEvent.InstallListPopulated, new UpdateListPopulatedEventArgs(updatesNotFailed));
                                foreach (Update update in updatesNotFailed)
                                {
                                    _queuedInstallations.Enqueue(update);
                                }
                                anyInstallationFound = true;

                            }
                        }
                    }
                }

                // Returning true keeps the installer loop polling while the new downloads run.
                if (needToStartInstaller)
                {
                    return true;
                }
                return anyInstallationFound;
            }

            return false;
        }
        #endregion Protected Methods

        #region Protected Members

        /// <summary>
        /// Current download rates.
        /// </summary>
        protected double _currentDownloadRate;

        /// <summary>
        /// Whether or not the internet connection was lost.
        /// </summary>
        protected bool _lostConnection;

        /// <summary>
        /// Synchronization lock.
        /// </summary>
        protected object _syncLock;

        /// <summary>
        /// Indicates whether downloads were paused due to system standby event.
        /// </summary>
        protected bool _downloadsPausedBySystemStandby;
        #endregion Protected Members
    }
}
