/*
 * Mutable update state shared between components: arguments, package and directory paths, update
 * mode and outcome.
 */
using SmartOrders.SmartUpdate.Model;

namespace SmartOrders.SmartUpdate.Config
{
    public interface ISmartUpdateConfig
    {
        string[] Args { get; set; }
        string UpdatePackagePath { get; set; }
        string BackupPackagePath { get; }
        string BackupPackageDataPath { get; set; }
        string SmartUpdateDirectory { get; set; }
        bool KilledFenroVexTrader { get; set; }
        UpdateMode UpdateMode { get; set; }
        UpdateResult UpdateResult { get; set; }
    }

    /// <summary>
    /// Auto applies the given local package; Silent and Force go through the live updater, and
    /// Silent also hides the form.
    /// </summary>
    public enum UpdateMode
    {
        Auto = 0,
        Silent = 1,
        Force = 2
    }
}
