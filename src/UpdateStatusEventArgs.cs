/*
 * Event data giving an update's outcome as a success flag plus an integer error code.
 */
using Torlalor.UpdateManager.UpdateModel;

namespace Torlalor.UpdateManager.UpdateProcess
{
    public sealed class UpdateStatusEventArgs : UpdateEventArgs
    {
        public UpdateStatusEventArgs(Update update, bool success, int errorCode)
            : base(update)
        {
            Success = success;
            // The two values are stored independently, and nothing here ties the error code to the
            // flag.
            ErrorCode = errorCode;
        }

        public bool Success { get; private set; }

        public int ErrorCode { get; private set; }
    }
}
