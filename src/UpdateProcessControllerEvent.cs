/*
 * Names the kinds of event of the update process, covering download, installation, restart,
 * completion and errors. No member is given a value, so each takes its position counted from zero,
 * and inserting a member changes the number of every member after it.
 */
namespace Torlalor.UpdateManager.UpdateProcess
{
    /// <summary>
    /// Names the events of the update process controller and installer.
    /// </summary>
    internal enum UpdateProcessControllerEvent
    {
        UpdateInstalling,
        UpdateInstallCancelled,
        UpdateInstalled,
        ProductCloseRequired,
        ProductRunningDialogCloseRequired,
        RestartRequired,
        UpdateDownloading,
        UpdateDownloadCancelled,
        UpdateDownloadProgressUpdated,
        DownloadRateUpdated,
        UpdateDownloadPaused,
        UpdateDownloadResumed,
        UpdateDownloaded,
        InstallListPopulated,
        DownloadListPopulated,
        UpdateProcessStarted,
        UpdateProcessCompleted,
        UpdateProcessCancelled,
        Finished,
        ErrorOccurred,
        NoConnectionOnResumeFromSystemStandby,
        SelfUpdateInstalling,
        SelfUpdateInstallingRestartRequired,
        UpdateInstallingRestartRequired,
        ExitRequired,
        SelfUpdateInstallingRestartRequiredStatus,
        DownloadSizeCalculated
    }
}
