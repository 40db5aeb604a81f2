//------------------------------------------------------------------------------
// Written by hand in the style of the class the resx designer (ResXFileCodeGenerator) makes.
// Add a property here for each string added to Strings.resx.
//------------------------------------------------------------------------------

namespace Torlalor.UpdateManager.Localization {
    using System;


    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal static class Strings {

        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Torlalor.UpdateManager.UpdateProcess.Localization.Strings", typeof(Strings).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to These products will be closed in {0} to install their updates: {1}.
        /// </summary>
        internal static string AutomaticallyInstallUpdatesMessage {
            get {
                return ResourceManager.GetString("AutomaticallyInstallUpdatesMessage", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Automatic Update Installation.
        /// </summary>
        internal static string AutomaticallyInstallUpdatesTitle {
            get {
                return ResourceManager.GetString("AutomaticallyInstallUpdatesTitle", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The update manager is still running. Double-click this icon to show it again.
        /// </summary>
        internal static string BalloonTooltipText {
            get {
                return ResourceManager.GetString("BalloonTooltipText", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to B/s.
        /// </summary>
        internal static string BytesPerSecond {
            get {
                return ResourceManager.GetString("BytesPerSecond", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Cancel.
        /// </summary>
        internal static string Cancel {
            get {
                return ResourceManager.GetString("Cancel", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Download cancelled.
        /// </summary>
        internal static string DownloadCancelled {
            get {
                return ResourceManager.GetString("DownloadCancelled", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Download failed ({0}).
        /// </summary>
        internal static string DownloadFailed {
            get {
                return ResourceManager.GetString("DownloadFailed", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Download rate:.
        /// </summary>
        internal static string DownloadRate {
            get {
                return ResourceManager.GetString("DownloadRate", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Downloaded {0} KB of {1} KB.
        /// </summary>
        internal static string DownloadSizeStatus1 {
            get {
                return ResourceManager.GetString("DownloadSizeStatus1", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Downloaded {0} KB of {1} MB.
        /// </summary>
        internal static string DownloadSizeStatus2 {
            get {
                return ResourceManager.GetString("DownloadSizeStatus2", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Downloaded {0} MB of {1} MB.
        /// </summary>
        internal static string DownloadSizeStatus3 {
            get {
                return ResourceManager.GetString("DownloadSizeStatus3", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Download status.
        /// </summary>
        internal static string DownloadStatus {
            get {
                return ResourceManager.GetString("DownloadStatus", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Details:.
        /// </summary>
        internal static string ErrorDetailsLabel {
            get {
                return ResourceManager.GetString("ErrorDetailsLabel", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to No details are available for this error.
        /// </summary>
        internal static string ErrorDetailsNotFoundText {
            get {
                return ResourceManager.GetString("ErrorDetailsNotFoundText", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Update Manager Error.
        /// </summary>
        internal static string ErrorDialogTitle {
            get {
                return ResourceManager.GetString("ErrorDialogTitle", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Error {0}.
        /// </summary>
        internal static string ErrorNumberLabel {
            get {
                return ResourceManager.GetString("ErrorNumberLabel", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Installation status.
        /// </summary>
        internal static string InstallStatus {
            get {
                return ResourceManager.GetString("InstallStatus", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Installation cancelled.
        /// </summary>
        internal static string InstallationCancelled {
            get {
                return ResourceManager.GetString("InstallationCancelled", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Installation failed ({0}).
        /// </summary>
        internal static string InstallationFailed {
            get {
                return ResourceManager.GetString("InstallationFailed", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The installation has finished.
        /// </summary>
        internal static string InstallationFinishedMessage {
            get {
                return ResourceManager.GetString("InstallationFinishedMessage", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Installation successful.
        /// </summary>
        internal static string InstallationSuccessful {
            get {
                return ResourceManager.GetString("InstallationSuccessful", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to KB/s.
        /// </summary>
        internal static string KilobytesPerSecond {
            get {
                return ResourceManager.GetString("KilobytesPerSecond", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to MB/s.
        /// </summary>
        internal static string MegabytesPerSecond {
            get {
                return ResourceManager.GetString("MegabytesPerSecond", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to OK.
        /// </summary>
        internal static string OK {
            get {
                return ResourceManager.GetString("OK", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Pause all downloads.
        /// </summary>
        internal static string PauseAllDownloads {
            get {
                return ResourceManager.GetString("PauseAllDownloads", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Paused.
        /// </summary>
        internal static string Paused {
            get {
                return ResourceManager.GetString("Paused", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Postpone.
        /// </summary>
        internal static string Postpone {
            get {
                return ResourceManager.GetString("Postpone", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Click Cancel to stop the update process.
        /// </summary>
        internal static string ProductRunningCancelHint {
            get {
                return ResourceManager.GetString("ProductRunningCancelHint", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to {0} is running. Please close {0} to go on with the installation of its update.
        /// </summary>
        internal static string ProductRunningMessage {
            get {
                return ResourceManager.GetString("ProductRunningMessage", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Product Running.
        /// </summary>
        internal static string ProductRunningTitle {
            get {
                return ResourceManager.GetString("ProductRunningTitle", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Queued for download.
        /// </summary>
        internal static string QueuedForDownload {
            get {
                return ResourceManager.GetString("QueuedForDownload", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Queued for installation.
        /// </summary>
        internal static string QueuedForInstallation {
            get {
                return ResourceManager.GetString("QueuedForInstallation", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Resume all downloads.
        /// </summary>
        internal static string ResumeAllDownloads {
            get {
                return ResourceManager.GetString("ResumeAllDownloads", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The update manager is updating itself and will now close. It...
        /// </summary>
        internal static string SelfUpdateExitNotice {
            get {
                return ResourceManager.GetString("SelfUpdateExitNotice", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The update manager has been updated. The computer must be...
        /// </summary>
        internal static string SelfUpdateRestartRequiredMsg {
            get {
                return ResourceManager.GetString("SelfUpdateRestartRequiredMsg", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The installation has finished, but some updates failed....
        /// </summary>
        internal static string SomeUpdatesFailedMessage {
            get {
                return ResourceManager.GetString("SomeUpdatesFailedMessage", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The computer must be restarted to finish installing the update. Restart now?
        /// </summary>
        internal static string SystemRestartRequired {
            get {
                return ResourceManager.GetString("SystemRestartRequired", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Unknown error {0}.
        /// </summary>
        internal static string UnknownErrorDescription {
            get {
                return ResourceManager.GetString("UnknownErrorDescription", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Installing Updates.
        /// </summary>
        internal static string UpdateDialogTitle {
            get {
                return ResourceManager.GetString("UpdateDialogTitle", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The update manager must restart to finish installing its...
        /// </summary>
        internal static string UpdateManagerRestartForTLS {
            get {
                return ResourceManager.GetString("UpdateManagerRestartForTLS", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Update Manager.
        /// </summary>
        internal static string UpdateManagerTitle {
            get {
                return ResourceManager.GetString("UpdateManagerTitle", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The update process was cancelled.
        /// </summary>
        internal static string UpdateProcessCancelledMessage {
            get {
                return ResourceManager.GetString("UpdateProcessCancelledMessage", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Updates are installing, please wait...
        /// </summary>
        internal static string UpdatesInstallingPleaseWait {
            get {
                return ResourceManager.GetString("UpdatesInstallingPleaseWait", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to There is no connection to the update server after the...
        /// </summary>
        internal static string WaitingForResumeText {
            get {
                return ResourceManager.GetString("WaitingForResumeText", resourceCulture);
            }
        }
    }
}
