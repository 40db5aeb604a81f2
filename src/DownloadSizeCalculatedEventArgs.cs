using System;

namespace Torlalor.UpdateManager.UpdateProcess
{
    /// <summary>
    /// The size of a downloaded piece (a delta) and the running total of all queued updates.
    /// </summary>
    public sealed class DownloadSizeCalculatedEventArgs : EventArgs
    {
        public DownloadSizeCalculatedEventArgs(long downloadSize, long totalDownloadSize)
        {
            DownloadSize = downloadSize;
            TotalDownloadSize = totalDownloadSize;
        }

        public long DownloadSize { get; private set; }

        public long TotalDownloadSize { get; private set; }
    }
}
