/*
 * Parses a package manifest XML into one smartUpdate entry and a list of file entries, each with a
 * name, an optional absolute or relative path, and an action. Relative paths are joined to the
 * root directory given at construction. Absolute paths keep the $APP_DATA_ROOT$ placeholder for
 * callers to replace.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using System.IO;

namespace SmartOrders.SmartUpdate.Model
{
    /// <summary>
    /// Parsed by name from the manifest's action attribute; Enum.Parse is case-sensitive here, so
    /// an action of "delete" throws and fails the load.
    /// </summary>
    public enum FileAction
    {
        None,
        Add,
        Delete
    }

    public class PackageInfo
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Placeholder in absolutePath values that callers replace with the data directory.
        /// </summary>
        public static string AbsolutePathWildCard = "$APP_DATA_ROOT$";

        public PackageInfo(string rootDirectory)
        {
            this.rootDirectory = rootDirectory;
        }

        public PackageInfo(PackageFile smartUpdateFile, List<PackageFile> files, string rootDirectory) : this(rootDirectory)
        {
            SmartUpdateFile = smartUpdateFile;
            Files = files;
        }

        public PackageFile SmartUpdateFile { get; private set; }
        public List<PackageFile> Files { get; private set; }

        private readonly string rootDirectory;

        /// <summary>
        /// Expects a package element containing smartUpdate and a files list of file elements. A
        /// missing element or action, or an unknown action, throws, is logged and returns false,
        /// and the properties may then be partly set.
        /// </summary>
        public bool LoadInfo(XDocument xPackageInfoDoc)
        {
            try
            {
                var xConfig = xPackageInfoDoc.Element("package");

                var xSmartUpdateFile = xConfig.Element("smartUpdate");
                this.SmartUpdateFile = new PackageFile
                {
                    Name = (string)xSmartUpdateFile.Attribute("name"),
                    AbsolutePath = xSmartUpdateFile.Attribute("absolutePath") != null ? (string)xSmartUpdateFile.Attribute("absolutePath") : null,
                    RelativePath = xSmartUpdateFile.Attribute("relativePath") != null ? Path.Combine(rootDirectory, (string)xSmartUpdateFile.Attribute("relativePath")) : null,
                    Action = (FileAction)Enum.Parse(typeof(FileAction), (string)xSmartUpdateFile.Attribute("action")),
                };

                // The list is replaced on each load, so a second call does not append to the old
                // one.
                this.Files = new List<PackageFile>();
                foreach (var xFile in xConfig.Element("files").Elements("file"))
                {
                    var file = new PackageFile
                    {
                        Name = (string)xFile.Attribute("name"),
                        AbsolutePath = xFile.Attribute("absolutePath") != null ? (string)xFile.Attribute("absolutePath") : null,
                        RelativePath = xFile.Attribute("relativePath") != null ? Path.Combine(rootDirectory, (string)xFile.Attribute("relativePath")) : null,
                        Action = (FileAction)Enum.Parse(typeof(FileAction), (string)xFile.Attribute("action")),
                    };
                    Files.Add(file);
                }
            }
            catch (Exception ex)
            {
                log.Debug("Error while reading PackageInfo file.");
                log.Error(ex.Message);
                log.Error(ex.StackTrace);
                return false;
            }

            return true;
        }
    }
}
