/*
 * Carries an ErrorException from the object raising an ErrorOccurred event to its handlers.
 */
using System;

namespace Torlalor.UpdateManager.Errors
{
    public sealed class ErrorOccurredEventArgs : EventArgs
    {
        public ErrorOccurredEventArgs(ErrorException error)
        {
            Error = error;
        }

        public ErrorException Error { get; private set; }
    }
}
