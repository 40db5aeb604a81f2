/*
 * Event data that passes subscribers the collection of updates.
 */
using System;
using System.Collections.Generic;
using Torlalor.UpdateManager.UpdateModel;

namespace Torlalor.UpdateManager.UpdateProcess
{
    public sealed class UpdateListPopulatedEventArgs : EventArgs
    {
        public UpdateListPopulatedEventArgs(IEnumerable<Update> updates)
        {
            // Stored by reference without copying or enumerating, so a lazy sequence runs only
            // when a subscriber reads it.
            Updates = updates;
        }

        public IEnumerable<Update> Updates { get; private set; }
    }
}
