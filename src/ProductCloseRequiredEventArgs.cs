using System;

namespace Torlalor.UpdateManager.UpdateProcess
{
    /// <summary>
    /// Names the product that must be closed before its update can be installed.
    /// </summary>
    public sealed class ProductCloseRequiredEventArgs : EventArgs
    {
        public ProductCloseRequiredEventArgs(string productName)
        {
            ProductName = productName;
        }

        public string ProductName { get; private set; }
    }
}
