/*
 * Contract for downloading a single Update. StartDownload begins the download, optionally in the
 * paused state, and Pause, Resume and Cancel steer it. The events report each stage, progress,
 * rate, computed size and any error.
 */
using System;
using Torlalor.UpdateManager.Errors;
using Torlalor.UpdateManager.UpdateModel;

namespace Torlalor.UpdateManager.UpdateProcess
{
    /// <summary>
    /// Downloads one update.
    /// </summary>
    internal interface IUpdateDownloader
    {
        Update Update { get; }

        event EventHandler<UpdateEventArgs> Downloading;
        event EventHandler<UpdateEventArgs> DownloadPaused;
        event EventHandler<UpdateEventArgs> DownloadResumed;
        event EventHandler<UpdateStatusEventArgs> Downloaded;
        event EventHandler<UpdateDownloadProgressUpdatedEventArgs> DownloadProgressUpdated;
        event EventHandler<UpdateDownloadRateUpdatedEventArgs> DownloadRateUpdated;
        event EventHandler<ErrorOccurredEventArgs> ErrorOccurred;
        event EventHandler<DownloadSizeCalculatedEventArgs> DownloadSizeCalculated;

        /// <summary>
        /// When paused is true, the download begins in the paused state and waits for Resume.
        /// </summary>
        void StartDownload(bool paused);

        void Pause();

        void Resume();

        void Cancel();
    }
}
