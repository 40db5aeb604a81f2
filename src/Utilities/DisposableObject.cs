using System;

namespace Torlalor.UpdateManager.Utilities
{
    /// <summary>
    /// Base class whose <see cref="Dispose"/> runs <see cref="Cleanup"/> exactly once.
    /// </summary>
    public abstract class DisposableObject : IDisposable
    {
        private bool _disposed;

        /// <summary>
        /// Releases the object's resources through <see cref="Cleanup"/>; later calls do nothing.
        /// </summary>
        public void Dispose()
        {
            lock (this)
            {
                if (_disposed)
                {
                    return;
                }
                _disposed = true;
            }
            Cleanup();
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases the resources of the derived class.
        /// </summary>
        protected virtual void Cleanup()
        {
        }
    }
}
