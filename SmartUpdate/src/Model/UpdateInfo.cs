/*
 * Reads the newest available version and the package URI from an update-info XML document.
 */
using NLog;
using System;
using System.Xml.Linq;

namespace SmartOrders.SmartUpdate.Model
{
    public class UpdateInfo
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        public Version NewestVersion { get; private set; }
        public string PackageUri { get; private set; }

        public bool LoadInfo(XDocument xUpdateInfoDoc)
        {
            try
            {
                log.Debug("Parsing update info");

                // Expects config/package with version600 and uri attributes. A missing element or
                // an unparsable version throws and yields false, while a missing uri leaves
                // PackageUri null.
                var xPackage = xUpdateInfoDoc.Element("config").Element("package");
                this.NewestVersion = Version.Parse((string)xPackage.Attribute("version600"));
                this.PackageUri = (string)xPackage.Attribute("uri");
                log.Debug("Newest version found: " + NewestVersion + ", uri: " + PackageUri);
            }
            catch (Exception ex)
            {
                log.Debug("Error while reading UpdateInfo file.");
                log.Error(ex.Message);
                log.Error(ex.StackTrace);
                return false;
            }
            return true;
        }
    }
}
