using System;

namespace Torlalor.UpdateManager.Utilities
{
    /// <summary>
    /// Decoding of the grid licence key. Deliberately not implemented: the key is hidden from the
    /// reader and is not decoded here; the key constant is empty, so the view never calls this.
    /// </summary>
    public static class Cryption
    {
        /// <summary>
        /// Always throws <see cref="NotSupportedException"/>.
        /// </summary>
        public static string Crypt(string text, int key)
        {
            throw new NotSupportedException("Decoding the licence key is not supported.");
        }
    }
}
