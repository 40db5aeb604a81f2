/*
 * Contract between an update process and its window. StartUpdateProcess receives the updates still
 * to download, the updates ready to install, maxDownloads and an IUpdateQuery. From then on the
 * controller reports only through its events: download and install stages per update, the filled
 * lists, self-update, restart and exit requests, and errors. Pause, resume, cancel and complete
 * calls steer the running process.
 */
using System;
using System.Collections.Generic;
using Torlalor.UpdateManager.Errors;
using Torlalor.UpdateManager.UpdateModel;

namespace Torlalor.UpdateManager.UpdateProcess
{
    /// <summary>
    /// Runs an update process: downloads, installs, and reports both through its events.
    /// </summary>
    public interface IUpdateProcessController
    {
        event EventHandler<UpdateEventArgs> UpdateInstalling;
        event EventHandler<UpdateEventArgs> UpdateInstallCancelled;
        event EventHandler<UpdateStatusEventArgs> UpdateInstalled;
        /// <summary>
        /// These three events match those of IUpdateProcessInstaller by name and argument type.
        /// </summary>
        event EventHandler<ProductCloseRequiredEventArgs> ProductCloseRequired;
        event EventHandler<EventArgs> ProductRunningDialogCloseRequired;
        event EventHandler<EventArgs> RestartRequired;
        event EventHandler<UpdateEventArgs> UpdateDownloading;
        event EventHandler<UpdateEventArgs> UpdateDownloadCancelled;
        event EventHandler<UpdateDownloadProgressUpdatedEventArgs> UpdateDownloadProgressUpdated;
        /// <summary>
        /// Takes DownloadRateUpdatedEventArgs, a different type from the
        /// UpdateDownloadRateUpdatedEventArgs of the per-download event in IUpdateDownloader.
        /// </summary>
        event EventHandler<DownloadRateUpdatedEventArgs> DownloadRateUpdated;
        event EventHandler<UpdateEventArgs> UpdateDownloadPaused;
        event EventHandler<UpdateEventArgs> UpdateDownloadResumed;
        event EventHandler<UpdateStatusEventArgs> UpdateDownloaded;
        event EventHandler<UpdateListPopulatedEventArgs> InstallListPopulated;
        event EventHandler<UpdateListPopulatedEventArgs> DownloadListPopulated;
        event EventHandler UpdateProcessStarted;
        event EventHandler<UpdateProcessCompletedEventArgs> UpdateProcessCompleted;
        event EventHandler UpdateProcessCancelled;
        event EventHandler Finished;
        event EventHandler<ErrorOccurredEventArgs> ErrorOccurred;
        event EventHandler NoConnectionOnResumeFromSystemStandby;
        event EventHandler SelfUpdateInstalling;
        event EventHandler SelfUpdateInstallingRestartRequired;
        event EventHandler UpdateInstallingRestartRequired;
        event EventHandler<ExitRequiredEventArgs> ExitRequired;
        event EventHandler<DownloadSizeCalculatedEventArgs> DownloadSizeCalculated;

        void StartUpdateProcess(IList<Update> updatesRequiringDownload, IList<Update> updatesReadyToInstall, int maxDownloads, IUpdateQuery updateQuery);

        void PauseDownloads();

        void ResumeDownloads();

        void Cancel();

        /// <summary>
        /// A second cancel entry, separate from Cancel, for a cancel made from the product-running
        /// form.
        /// </summary>
        void CancelFromProductRunningForm();

        void Complete();
    }

    /// <summary>
    /// The window of an update process.
    /// </summary>
    public interface IUpdateProcessView
    {
    }
}
