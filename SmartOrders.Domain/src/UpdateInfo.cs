/*
 * Reads the newest published version and the package URI from an update descriptor XML.
 */
using NLog;
using System;
using System.Xml.Linq;

namespace SmartOrders.Domain
{
    public class UpdateInfo
    {
        public Version NewestVersion { get; private set; }
        public string PackageUri { get; private set; }

        #region StaticMember

        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        #endregion

        /// <summary>
        /// Reads the version600 and uri attributes of config/package. A missing element or a
        /// missing or malformed version makes it log and return false, and the properties keep
        /// their earlier values, null before the first successful load. A missing uri attribute is
        /// not an error and leaves PackageUri null.
        /// </summary>
        public bool LoadInfo(XDocument xUpdateInfoDoc)
        {
            try
            {
                log.Debug("Parsing update info");
                var xConfig = xUpdateInfoDoc.Element("config");
                var xPackageRoot = xConfig.Element("package");
                NewestVersion = Version.Parse((string)xPackageRoot.Attribute("version600"));
                PackageUri = (string)xPackageRoot.Attribute("uri");
                log.Debug("Newest version found: " + NewestVersion + ", uri: " + PackageUri);
                return true;
            }
            catch (Exception ex)
            {
                log.Debug("Error while reading UpdateInfo file.");
                log.Error(ex.Message);
                log.Error(ex.StackTrace);
                return false;
            }
        }
    }
}
