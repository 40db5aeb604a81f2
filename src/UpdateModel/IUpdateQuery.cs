using System.Collections.Generic;

namespace Torlalor.UpdateManager.UpdateModel
{
    /// <summary>
    /// Asks which updates are available.
    /// </summary>
    public interface IUpdateQuery
    {
        /// <summary>
        /// Returns the updates that still need downloading and those ready to install.
        /// </summary>
        QueryResults QueryForUpdates();
    }

    /// <summary>
    /// The result of an update query.
    /// </summary>
    public class QueryResults
    {
        public QueryResults(IList<Update> updatesRequiringDownload, IList<Update> updatesReadyToInstall)
        {
            UpdatesRequiringDownload = updatesRequiringDownload;
            UpdatesReadyToInstall = updatesReadyToInstall;
        }

        public IList<Update> UpdatesRequiringDownload { get; private set; }

        public IList<Update> UpdatesReadyToInstall { get; private set; }
    }
}
