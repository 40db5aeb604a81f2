/*
 * Base event data holding the update an event concerns; subclasses add progress, rate or status
 * values.
 */
using System;
using Torlalor.UpdateManager.UpdateModel;

namespace Torlalor.UpdateManager.UpdateProcess
{
    public class UpdateEventArgs : EventArgs
    {
        public UpdateEventArgs(Update update)
        {
            Update = update;
        }

        public Update Update { get; private set; }
    }
}
