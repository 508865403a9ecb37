/*
 * Parses a package descriptor XML into the updater's own entry and a list of file entries,
 * resolving relative paths against the root directory given at construction. The single-argument
 * constructor leaves both entries null until LoadInfo succeeds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;


namespace SmartOrders.Domain
{
    public class PackageInfo
    {
        public static string AbsolutePathWildCard = "$APP_DATA_ROOT$";
        private readonly string rootDirectory;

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

        /// <summary>
        /// Expects a package root with a smartUpdate element and a files element of file children.
        /// A missing element, or a missing or unknown action name (Enum.Parse is case-sensitive),
        /// makes it log and return false. On failure the properties may hold partial results, since
        /// SmartUpdateFile is set before Files is filled.
        /// </summary>
        public bool LoadInfo(XDocument xPackageInfoDoc)
        {
            try
            {
                var xPackageRoot = xPackageInfoDoc.Element("package");

                var xSmartUpdate = xPackageRoot.Element("smartUpdate");
                // An absolutePath attribute is kept verbatim, while relativePath is joined to
                // rootDirectory, e.g. root C:\App with bin\a.dll gives C:\App\bin\a.dll; either
                // may be null.
                var file = new PackageFile
                {
                    Name = (string)xSmartUpdate.Attribute("name"),
                    AbsolutePath = (xSmartUpdate.Attribute("absolutePath") != null)
                                    ? (string)xSmartUpdate.Attribute("absolutePath")
                                    : null,
                    RelativePath = (xSmartUpdate.Attribute("relativePath") != null)
                                    ? Path.Combine(rootDirectory, (string)xSmartUpdate.Attribute("relativePath"))
                                    : null,
                    Action = (FileAction)Enum.Parse(typeof(FileAction), (string)xSmartUpdate.Attribute("action"))
                };

                SmartUpdateFile = file;

                // Files is replaced rather than appended to, so repeated loads do not pile up
                // entries.
                Files = new List<PackageFile>();

                var xFiles = xPackageRoot.Element("files");
                foreach (var xFile in xFiles.Elements("file"))
                {
                    file = new PackageFile
                    {
                        Name = (string)xFile.Attribute("name"),
                        AbsolutePath = (xFile.Attribute("absolutePath") != null)
                                        ? (string)xFile.Attribute("absolutePath")
                                        : null,
                        RelativePath = (xFile.Attribute("relativePath") != null) 
                                        ? Path.Combine(rootDirectory, (string)xFile.Attribute("relativePath"))
                                        : null,
                        Action = (FileAction)Enum.Parse(typeof(FileAction), (string)xFile.Attribute("action"))
                    };
                    Files.Add(file);
                }
                return true;
            }
            catch (Exception ex)
            {
                log.Debug("Error while reading PackageInfo file.");
                log.Error(ex.Message);
                log.Error(ex.StackTrace);
                return false;
            }
        }

        private static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();
    }
}
