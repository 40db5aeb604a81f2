using System;
using System.Collections.Specialized;
using System.Configuration;
using System.Globalization;
using System.Net;
using Torlalor.UpdateManager.UpdateModel;
using Torlalor.UpdateManager.Utilities;

namespace Torlalor.UpdateManager.Remoting
{
    /// <summary>
    /// Sends a record of each installation or failed download to the update server.
    /// </summary>
    public class UpdateManagerInstallationLogs
    {
        /// <summary>
        /// POSTs one record to UpdateManager/InstallationLogs; a failure is logged, not thrown.
        /// </summary>
        /// <param name="update">The update.</param>
        /// <param name="productName">The name of its product.</param>
        /// <param name="autoInstall">Whether it was installed automatically.</param>
        /// <param name="reserved">Not used by the record.</param>
        /// <param name="downloadFailed">Whether the record is of a failed download.</param>
        public void WriteInstallationLogsOnServer(Update update, string productName, bool autoInstall, bool reserved, bool downloadFailed)
        {
            try
            {
                NameValueCollection fields = new NameValueCollection();
                fields["Time"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                fields["Machine"] = Environment.MachineName;
                fields["Product"] = productName;
                fields["UpdateId"] = update.UpdateId;
                fields["Update"] = update.Name;
                fields["Version"] = update.UpdateVersion;
                fields["Result"] = downloadFailed ? "DownloadFailed" : update.UpdateResult.ToString();
                fields["Installation"] = autoInstall ? "Automatic" : "Manual";
                using (WebClient client = new WebClient())
                {
                    client.UploadValues(new Uri(new Uri(ConfigurationManager.AppSettings["UpdateServerUrl"]), "UpdateManager/InstallationLogs"), fields);
                }
            }
            catch (Exception e)
            {
                Logger.DefaultInstance.TryLog(this, LogMessages.GetLogMessage("Could not write the installation log on the server for update: ") + update.Name);
                Logger.DefaultInstance.TryLog(this, e);
            }
        }
    }
}
