using System;
using System.Configuration;
using System.IO;

namespace Torlalor.UpdateManager
{
    /// <summary>
    /// Constants and settings shared by the update manager.
    /// </summary>
    public static class UpdateManagerConstants
    {
        /// <summary>
        /// Full path of the folder updates are downloaded to: the DownloadDirectory setting, or
        /// Downloads in the program's data folder when the setting is empty.
        /// </summary>
        public static readonly string DownloadDirectory = GetDownloadDirectory();

        /// <summary>Licence key of the grid; empty, so the grid runs unlicensed.</summary>
        public const string XceedGridLicenseKey = "";

        /// <summary>Separates minutes and seconds of the countdown; the text is read back as a number.</summary>
        public const string ColonSymbol = ".";

        public const string CommaSpace = ", ";

        /// <summary>Process that needs longer to shut down after it is ended.</summary>
        public const string IcenProcess = "icen";

        // Common names of the trusted installer signers, in lower case.
        public const string TorlalorCommonName = "cn=torlalor";
        public const string MicrosoftCommonName = "cn=microsoft corporation";
        public const string MCRCommonName = "cn=mcr";
        public const string IDSCCommonName = "cn=idsc";

        public const string NoFileVersion = "No file version";
        public const string NAFileVersion = "N/A";

        /// <summary>Milliseconds between checks whether a product has been closed.</summary>
        public const int ProductCloseCheckInterval = 1000;

        /// <summary>Milliseconds between checks for a connection after standby.</summary>
        public const int TimeDelay = 5000;

        /// <summary>Checks for a connection after standby; also the retries of an empty speed test read.</summary>
        public const int MaximumAttempts = 3;

        // Log texts.
        public const string prerequisitesSatisfyError = "Prerequisite not satisfied: ";
        public const string prerequisitesSatisfyErrorCont = " needs ";
        public const string ProcessKilled = "Process ended for the automatic installation: ";
        public const string DialogBoxCloseStatus = "Automatic installation dialog closed.";
        public const string InstallerThreadStart = "Starting the installer thread.";
        public const string TestRequestStreamError = "The speed test response has no stream.";
        public const string NetworkSpeedError = "Could not measure the network speed: ";
        public const string NetworkUnstable = "The network is unstable.";
        public const string TaskEndError = "Could not end the process: ";
        public const string TimeOutElapsed = "The process had already ended: ";
        public const string PausingUpdateDownload = "Pausing the downloads for system standby.";
        public const string ResumingUpdateDownload = "Resuming the downloads after system standby.";
        public const string NoConnectionWhileResume = "No connection after system standby.";

        private static string GetDownloadDirectory()
        {
            string setting = ConfigurationManager.AppSettings["DownloadDirectory"];
            if (string.IsNullOrEmpty(setting))
            {
                setting = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Torlalor", "UpdateManager", "Downloads");
            }
            return Path.GetFullPath(setting);
        }
    }
}
