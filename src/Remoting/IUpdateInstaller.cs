using System;
using System.Collections.Generic;
using Torlalor.UpdateManager.UpdateLib.UpdateModel;
using Torlalor.UpdateManager.UpdateModel;

namespace Torlalor.UpdateManager.Remoting
{
    /// <summary>
    /// Installs updates; served by the installer service.
    /// </summary>
    public interface IUpdateInstaller : IDisposable
    {
        /// <summary>Runs the update's installer and returns its result and exit code.</summary>
        UpdateResult InstallUpdate(Update update, out int returnCode);

        /// <summary>Starts the self update once the process <paramref name="procId"/> has ended.</summary>
        bool StartSelfUpdate(Update update, int procId);

        /// <summary>Deletes the self update's file once the self update is done.</summary>
        bool OnSelfUpdateCompleted(string fileToDelete, int procId);
    }

    /// <summary>
    /// The registry of installed products; served by the installer service.
    /// </summary>
    public interface IProductRegistry
    {
        string GetProductName(string productId);

        /// <summary>Whether a process of the product's executable is running.</summary>
        bool CheckProductIsRunning(string productId);

        /// <summary>The installed version, as a <see cref="System.Version"/> string.</summary>
        string GetInstalledProductVersion(string productId);

        /// <summary>Locks the product against other installations; false when it is already locked.</summary>
        bool LockProduct(string productId);

        void UnlockProduct(string productId);

        bool IsShowHistoryEnabled(string productId);

        /// <summary>The executables of all products.</summary>
        IList<ProductExecutableName> GetProductExecutableNames();
    }
}
