/*
 * Event data carrying a download rate as a double, set once at construction and read-only
 * afterwards.
 */
using System;

namespace Torlalor.UpdateManager.UpdateProcess
{
    public class DownloadRateUpdatedEventArgs : EventArgs
    {
        public DownloadRateUpdatedEventArgs(double downloadRate)
        {
            DownloadRate = downloadRate;
        }

        public double DownloadRate { get; private set; }
    }
}
