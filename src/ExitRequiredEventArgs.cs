using System;

namespace Torlalor.UpdateManager.UpdateProcess
{
    /// <summary>
    /// Asks the application to exit; ForceExit closes the window too.
    /// </summary>
    public sealed class ExitRequiredEventArgs : EventArgs
    {
        public ExitRequiredEventArgs(bool forceExit)
        {
            ForceExit = forceExit;
        }

        public bool ForceExit { get; private set; }
    }
}
