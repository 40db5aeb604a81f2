/*
 * Event data that adds a download completion figure to the update held by the base event data.
 */
using Torlalor.UpdateManager.UpdateModel;

namespace Torlalor.UpdateManager.UpdateProcess
{
    public sealed class UpdateDownloadProgressUpdatedEventArgs : UpdateEventArgs
    {
        public UpdateDownloadProgressUpdatedEventArgs(Update update, float percentageComplete)
            : base(update)
        {
            // Any float is stored unchanged, with no range check.
            PercentageComplete = percentageComplete;
        }

        public float PercentageComplete { get; private set; }
    }
}
