using System;

namespace Torlalor.UpdateManager.UpdateProcess
{
    /// <summary>
    /// The user's answer to the restart question of a self update.
    /// </summary>
    public sealed class SelfUpdateRestartRequiredStatusEventArgs : EventArgs
    {
        public SelfUpdateRestartRequiredStatusEventArgs(bool forceExit)
        {
            ForceExit = forceExit;
        }

        public bool ForceExit { get; private set; }
    }
}
