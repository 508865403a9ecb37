/*
 * Plain implementation of the update settings, with a lazily computed, cached backup package path.
 */
using System.IO;
using System.Reflection;
using SmartOrders.SmartUpdate.Model;

namespace SmartOrders.SmartUpdate.Config
{
    public class SmartUpdateConfig : ISmartUpdateConfig
    {
        public string[] Args { get; set; }
        public string UpdatePackagePath { get; set; }
        public string SmartUpdateDirectory { get; set; }

        private string backupPackagePath;
        public string BackupPackagePath
        {
            get
            {
                // Computed on first read and cached, so later changes to SmartUpdateDirectory do
                // not change it; set that directory before the first read.
                if (backupPackagePath == null)
                {
                    var backupPackageDirectory = Path.Combine(SmartUpdateDirectory, @"experts\files");
                    if (File.Exists(Path.Combine(SmartUpdateDirectory, "SmartOrders.dll")))
                    {
                        var version = AssemblyName.GetAssemblyName(Path.Combine(SmartUpdateDirectory, "SmartOrders.dll")).Version;
                        backupPackagePath = Path.Combine(backupPackageDirectory, $"package_{version.Major}_{version.Minor}_{version.Build}_{version.Revision}_backup.zip");
                    }
                    else
                    {
                        backupPackagePath = Path.Combine(backupPackageDirectory, "package_backup.zip");
                    }
                }
                return backupPackagePath;
            }
        }
        public string BackupPackageDataPath { get; set; }
        public bool KilledFenroVexTrader { get; set; }
        public UpdateMode UpdateMode { get; set; }
        public UpdateResult UpdateResult { get; set; }
    }
}
