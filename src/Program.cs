using System;
using System.Threading;
using System.Windows.Forms;
using Torlalor.UpdateManager.Errors;
using Torlalor.UpdateManager.Localization;
using Torlalor.UpdateManager.UpdateModel;

namespace Torlalor.UpdateManager.UpdateProcess
{
    /// <summary>
    /// The start of the update manager.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// Downloads started at once before the controller has measured the link; it sets its own limit.
        /// </summary>
        private const int MaxDownloads = 1;

        /// <summary>
        /// Asks for the available updates and runs the update process until it finishes.
        /// </summary>
        [STAThread]
        private static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            UpdateQuery query = new UpdateQuery();
            QueryResults results;
            try
            {
                results = query.QueryForUpdates();
            }
            catch (ErrorException e)
            {
                UpdateProcessManager.Logger.TryLog(null, e);
                ErrorDialog.Show(null, e.ErrorNumber, LocaleManager.GetErrorDescription(e.ErrorNumber), LocaleManager.GetErrorDetails(e.ErrorNumber));
                return;
            }

            SynchronizationContext uiContext = new WindowsFormsSynchronizationContext();
            UpdateProcessManager manager = new UpdateProcessManager();
            EventHandler exit = (sender, e) => uiContext.Post(state => Application.ExitThread(), null);
            manager.UpdateProcessFinished += exit;
            manager.ExitRequired += exit;
            manager.StartUpdateProcess(results.UpdatesRequiringDownload, results.UpdatesReadyToInstall, MaxDownloads, query);
            Application.Run();

            // The update process's threads may still be working after the window asked the
            // application to exit: end the process rather than wait for them.
            Environment.Exit(0);
        }
    }
}
