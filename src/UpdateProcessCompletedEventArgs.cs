/*
 * Event data signalling completion, with one read-only flag, AnyFailed, fixed at construction.
 */
using System;

namespace Torlalor.UpdateManager.UpdateProcess
{
    public sealed class UpdateProcessCompletedEventArgs : EventArgs
    {
        public UpdateProcessCompletedEventArgs(bool anyFailed)
        {
            AnyFailed = anyFailed;
        }

        public bool AnyFailed { get; private set; }
    }
}
