using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Torlalor.UpdateManager.FCL_Wrappers;
using Torlalor.UpdateManager.Remoting;

namespace Torlalor.UpdateManager.UpdateModel
{
    /// <summary>
    /// Asks the update server's catalog for the updates newer than the installed products.
    /// </summary>
    public class UpdateQuery : IUpdateQuery
    {
        /// <summary>The catalog, relative to the update server.</summary>
        public const string CatalogUrl = "UpdateManager/updates.xml";

        private static readonly XmlSerializer s_catalogSerializer = new XmlSerializer(typeof(List<Update>), new XmlRootAttribute("Updates"));

        /// <summary>
        /// Reads the catalog and returns the updates newer than the installed version of their
        /// product: those whose files are all in their local directory are ready to install, the
        /// others require download.
        /// </summary>
        public QueryResults QueryForUpdates()
        {
            List<Update> catalog;
            using (IHttpWebResponse response = new CommunicationProvider().GetWebResponse(CatalogUrl))
            using (Stream stream = response.GetResponseStream())
            {
                catalog = (List<Update>)s_catalogSerializer.Deserialize(stream);
            }

            List<Update> requiringDownload = new List<Update>();
            List<Update> readyToInstall = new List<Update>();
            foreach (Update update in catalog)
            {
                Version installed = new Version(ProductController.GetInstalledProductVersion(update.ProductId));
                if (new Version(update.UpdateVersion) <= installed)
                {
                    continue;
                }
                update.Prerequisites = catalog.Where(other => update.PrerequisitesId.Contains(other.UpdateId)).ToList();
                if (update.Files.All(file => IsDownloaded(update, file)))
                {
                    readyToInstall.Add(update);
                }
                else
                {
                    requiringDownload.Add(update);
                }
            }
            return new QueryResults(requiringDownload, readyToInstall);
        }

        private static bool IsDownloaded(Update update, PackageInformation.FileInformation file)
        {
            FileInfo local = new FileInfo(update.LocalDirectory + file.FileName);
            return local.Exists && local.Length == file.Size;
        }
    }
}
