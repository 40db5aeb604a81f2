/*
 * Event data tying a download rate to one update; unlike the rate-only event data, it also carries
 * the update.
 */
using Torlalor.UpdateManager.UpdateModel;

namespace Torlalor.UpdateManager.UpdateProcess
{
    public class UpdateDownloadRateUpdatedEventArgs : UpdateEventArgs
    {
        public UpdateDownloadRateUpdatedEventArgs(Update update, double downloadRate)
            : base(update)
        {
            DownloadRate = downloadRate;
        }

        public double DownloadRate { get; private set; }
    }
}
