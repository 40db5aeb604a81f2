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
            catch (Exception e)
            {
                // As the installer loop does: an error shows its own number, anything else the unknown error.
                UpdateProcessManager.Logger.TryLog(null, e);
                ErrorException error = e as ErrorException ?? new ErrorException(DownloadManagerErrors.APPLICATION_UNKNOWN_ERROR, e);
                ErrorDialog.Show(null, error.ErrorNumber, LocaleManager.GetErrorDescription(error.ErrorNumber), LocaleManager.GetErrorDetails(error.ErrorNumber));
                return;
            }

            UpdateProcessManager manager = new UpdateProcessManager();
            // The events are raised on the update process's threads, which still have work to do
            // (history, server records): end the process once the raising thread has ended. The
            // message loop is left running, so the window is never destroyed while the view's
            // progress bar refresh thread still posts to it.
            EventHandler exit = (sender, e) =>
            {
                Thread raising = Thread.CurrentThread;
                ThreadPool.QueueUserWorkItem(state =>
                {
                    raising.Join();
                    Environment.Exit(0);
                });
            };
            manager.UpdateProcessFinished += exit;
            manager.ExitRequired += exit;
            manager.RestartRequired += exit;
            manager.StartUpdateProcess(results.UpdatesRequiringDownload, results.UpdatesReadyToInstall, MaxDownloads, query);
            Application.Run();

            // The message loop ended through Application.Exit (the view, the installer): other threads
            // of the update process (downloads, progress) may still be running, end the process.
            Environment.Exit(0);
        }
    }
}
