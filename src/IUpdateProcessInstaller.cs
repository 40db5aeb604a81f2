/*
 * Contract for installing one update. InstallUpdate returns an UpdateResult, and setting Cancel
 * asks the installation to stop. The events request that a running product close, that the
 * product-running dialog close, or a restart.
 */
using System;
using Torlalor.UpdateManager.UpdateModel;

namespace Torlalor.UpdateManager.UpdateProcess
{
    /// <summary>
    /// Installs one update through the installer service.
    /// </summary>
    internal interface IUpdateProcessInstaller
    {
        bool Cancel { get; set; }

        event EventHandler<ProductCloseRequiredEventArgs> ProductCloseRequired;
        event EventHandler<EventArgs> ProductRunningDialogCloseRequired;
        event EventHandler<EventArgs> RestartRequired;

        UpdateResult InstallUpdate();

        bool StartSelfUpdate(int procId);

        bool OnSelfUpdateCompleted(string selfUpdateFilenameToDelete, int procId);

        string GetProductVersion();

        void WriteInstallationHistory(bool autoInstall);

        void WriteInstallationLogsOnServer(bool autoInstall);
    }
}
