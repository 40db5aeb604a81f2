/*
 * Forwards each product query to the installer service's product registry, one remote call per
 * method, getting a new remoting proxy through RemotingProvider on every access instead of keeping
 * one in this class.
 */
namespace Torlalor.UpdateManager.Remoting
{
    /// <summary>
    /// Asks the installer service's product registry about installed products.
    /// </summary>
    public static class ProductController
    {
        public static string GetProductName(string productId)
        {
            return Registry.GetProductName(productId);
        }

        public static bool CheckProductIsRunning(string productId)
        {
            return Registry.CheckProductIsRunning(productId);
        }

        public static string GetInstalledProductVersion(string productId)
        {
            return Registry.GetInstalledProductVersion(productId);
        }

        public static bool LockProduct(string productId)
        {
            return Registry.LockProduct(productId);
        }

        public static void UnlockProduct(string productId)
        {
            Registry.UnlockProduct(productId);
        }

        public static bool IsShowHistoryEnabled(string productId)
        {
            return Registry.IsShowHistoryEnabled(productId);
        }

        private static IProductRegistry Registry
        {
            // Resolved on each access: the address is the InstallerServiceUrl setting joined with
            // the name IProductRegistry, and the first call in the process registers the TCP
            // client channel.
            get { return RemotingProvider.GetProvider<IProductRegistry>(); }
        }
    }
}
