/*
 * Borderless progress window that runs the update on a background task once shown and records the
 * outcome in the shared config. In Auto mode it applies the configured package directly. Otherwise
 * it reloads the live updater's config and passes UpdateFiles as a callback that receives a
 * package path. UpdateFiles checks access rights, refuses when target files are locked, backs up
 * program-directory and data-directory files into two zips, extracts the package, and restores
 * both backups if extraction fails. The form closes on the UI thread when the task ends.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Windows.Forms;
using SmartOrders.SmartUpdate.Helpers;
using SmartOrders.SmartUpdate.Model;
using SmartOrders.SmartUpdate.Services;
using SmartOrders.SmartUpdate.Config;

namespace SmartOrders.SmartUpdate.Forms
{
    public partial class UpdateForm : Form, IForm
    {
        private readonly ISmartUpdateConfig smartUpdateConfig;
        private readonly ILiveUpdater liveUpdater;

        public UpdateForm(ISmartUpdateConfig smartUpdateConfig, ILiveUpdater liveUpdater)
        {
            this.InitializeComponent();
            this.smartUpdateConfig = smartUpdateConfig;
            this.liveUpdater = liveUpdater;
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            // Silent mode hides the window, but the form is still shown so that OnShown fires and
            // the update runs.
            this.Visible = !(smartUpdateConfig.UpdateMode == UpdateMode.Silent);
            // Work runs off the UI thread so the window stays responsive while files are copied.
            System.Threading.Tasks.Task.Factory.StartNew(() =>
                {
                    if (smartUpdateConfig.UpdateMode == UpdateMode.Auto)
                    {
                        smartUpdateConfig.UpdateResult = this.UpdateFiles(smartUpdateConfig.UpdatePackagePath);
                    }
                    else
                    {
                        // Config is reloaded before every live update; Update gets UpdateFiles as
                        // its callback and experts\files\ under the update directory as the
                        // package directory.
                        this.liveUpdater.ReloadConfig();
                        smartUpdateConfig.UpdateResult = this.liveUpdater.Update(this.UpdateFiles, Path.Combine(smartUpdateConfig.SmartUpdateDirectory, "experts\\files\\"));
                    }
                }
            )
            .ContinueWith(
                (t) =>
                {
                    // The continuation runs on the captured UI synchronization context, so Close
                    // runs on the form's thread. A faulted task overrides any stored result with
                    // Failed.
                    this.Close();
                    if (t.Exception != null) smartUpdateConfig.UpdateResult = UpdateResult.Failed;
                },
                System.Threading.Tasks.TaskScheduler.FromCurrentSynchronizationContext()
            );
        }

        /// <summary>
        /// Returns FilesInUse if any target is locked, and Success after extraction and deletion of
        /// Delete-action files. It returns Failed if package info is null, a backup zip fails or
        /// extraction fails; an extraction failure first triggers a rollback.
        /// </summary>
        private UpdateResult UpdateFiles(string updatePackagePath)
        {
            smartUpdateConfig.UpdatePackagePath = updatePackagePath;
            if (!Directory.Exists(Path.GetDirectoryName(smartUpdateConfig.UpdatePackagePath)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(smartUpdateConfig.UpdatePackagePath));
            }

            // With no matching data directory, the update directory itself is used, so
            // absolute-path entries resolve there.
            var dataDirectory = VersionHelpers.GetDataDirectory(smartUpdateConfig.SmartUpdateDirectory);
            if (string.IsNullOrEmpty(dataDirectory))
            {
                dataDirectory = smartUpdateConfig.SmartUpdateDirectory;
            }

            var packageManager = new PackageManager(smartUpdateConfig.UpdatePackagePath, smartUpdateConfig.SmartUpdateDirectory, dataDirectory);

            var updatePackageInfo = packageManager.GetPackageInfo();
            if (updatePackageInfo != null)
            {
                // Rights are checked before the lock test and the backups, so access is handled
                // before any file is written.
                this.CheckRightsToPackageFiles(updatePackageInfo, dataDirectory);
                if (this.IsPackageFilesLocked(updatePackageInfo, dataDirectory))
                {
                    return UpdateResult.FilesInUse;
                }

                // The data backup reuses the program backup's file name but lives in the data
                // directory; both paths must be set before the rollback below.
                smartUpdateConfig.BackupPackageDataPath = Path.Combine(dataDirectory, Path.GetFileName(smartUpdateConfig.BackupPackagePath));
                // First backup: relative-path files, resolved under the update directory, zipped
                // with that directory as root.
                if (PackageManager.CreateZip(updatePackageInfo.Files.Where(f => f.RelativePath != null).Select(s => Path.Combine(smartUpdateConfig.SmartUpdateDirectory, s.RelativePath, s.Name)).ToList(), smartUpdateConfig.BackupPackagePath, smartUpdateConfig.SmartUpdateDirectory))
                {
                    // Second backup: absolute-path files with the $APP_DATA_ROOT$ placeholder
                    // replaced by the data directory trimmed of backslashes, e.g.
                    // $APP_DATA_ROOT$\sub with data directory C:\D\ becomes C:\D\sub.
                    if (PackageManager.CreateZip(updatePackageInfo.Files.Where(f => f.AbsolutePath != null).Select(s => Path.Combine(s.AbsolutePath.Replace(PackageInfo.AbsolutePathWildCard, dataDirectory.Trim('\\')), s.Name)).ToList(), smartUpdateConfig.BackupPackageDataPath, dataDirectory))
                    {
                        // Deletions happen only after a successful extraction, so files marked
                        // Delete survive a failed update.
                        if (packageManager.Extract(updatePackageInfo))
                        {
                            this.DeleteFiles(updatePackageInfo, dataDirectory);
                            return UpdateResult.Success;
                        }
                        // Try to rollback
                        PackageManager.Extract(smartUpdateConfig.BackupPackagePath, smartUpdateConfig.SmartUpdateDirectory);
                        // Both restores run, their results are not checked, and the method still
                        // returns Failed.
                        PackageManager.Extract(smartUpdateConfig.BackupPackageDataPath, dataDirectory);
                    }
                }
            }
            return UpdateResult.Failed;
        }

        /// <summary>
        /// Checks each file's program and data locations; when a file has both paths, the
        /// data-location result replaces the program-location one.
        /// </summary>
        private void CheckRightsToPackageFiles(PackageInfo updatePackageInfo, string dataDirectory)
        {
            foreach (var file in updatePackageInfo.Files)
            {
                bool hasWriteAccess = true;
                if (file.RelativePath != null)
                {
                    hasWriteAccess = CheckRightsToPackageFile(Path.Combine(smartUpdateConfig.SmartUpdateDirectory, file.RelativePath, file.Name));
                }

                if (file.AbsolutePath != null)
                {
                    hasWriteAccess = CheckRightsToPackageFile(Path.Combine(file.AbsolutePath.Replace(PackageInfo.AbsolutePathWildCard, dataDirectory.Trim('\\')), file.Name));
                }

                if (!hasWriteAccess)
                {
                    // Called for each file that lacks access, passing the original command-line
                    // arguments.
                    Utils.RestartWithAdminRights(smartUpdateConfig.Args);
                }
            }
        }

        /// <summary>
        /// True only when the file can be deleted and its folder written. A missing file or folder
        /// counts as allowed, so a new file in a new folder passes.
        /// </summary>
        private bool CheckRightsToPackageFile(string filePath)
        {
            bool? hasDeleteAccess = null;
            if (!File.Exists(filePath))
            {
                hasDeleteAccess = true;
            } 
            else
            {
                hasDeleteAccess = Utils.FileAccessRight(filePath, FileSystemRights.Delete);
            }
            
            var directory = Path.GetDirectoryName(filePath);
            bool? hasWriteAccess = null;
            if (!Directory.Exists(directory))
            {
                hasWriteAccess = true;
            } 
            else
            {
                hasWriteAccess = Utils.FileAccessRight(directory, FileSystemRights.Write);
            }
            

            if (hasDeleteAccess.HasValue && hasDeleteAccess.Value && hasWriteAccess.HasValue && hasWriteAccess.Value)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true as soon as any file is locked in either location. Absent paths are skipped,
        /// and an empty file list gives false.
        /// </summary>
        private bool IsPackageFilesLocked(PackageInfo updatePackageInfo, string dataDirectory)
        {
            foreach (var file in updatePackageInfo.Files)
            {
                bool? isLocked = null;
                bool? isLockedData = null;
                if (file.RelativePath != null)
                {
                    isLocked = Utils.IsFileLocked(Path.Combine(smartUpdateConfig.SmartUpdateDirectory, file.RelativePath, file.Name));
                }

                if (file.AbsolutePath != null)
                {
                    isLockedData = Utils.IsFileLocked(
                        Path.Combine(
                            file.AbsolutePath.Replace(PackageInfo.AbsolutePathWildCard, dataDirectory.Trim('\\')),
                            file.Name)
                        );
                }

                if ((isLocked != null && isLocked.Value) || (isLockedData != null && isLockedData.Value))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Removes each Delete-action file from its program location and its data location, where
        /// those paths are given.
        /// </summary>
        private void DeleteFiles(PackageInfo updatePackageInfo, string dataDirectory)
        {
            foreach (var file in updatePackageInfo.Files)
            {
                if (file.Action == FileAction.Delete)
                {
                    string filePathToDelete = null;

                    if (file.RelativePath != null)
                    {
                        filePathToDelete = Path.Combine(smartUpdateConfig.SmartUpdateDirectory, file.RelativePath, file.Name);
                        DeleteFile(filePathToDelete);
                    }

                    if (file.AbsolutePath != null)
                    {
                        filePathToDelete = Path.Combine(file.AbsolutePath.Replace(PackageInfo.AbsolutePathWildCard, dataDirectory.Trim('\\')), file.Name);
                        DeleteFile(filePathToDelete);
                    }
                }
            }
        }

        /// <summary>
        /// Ignores missing files and any delete error, so one undeletable file does not fail an
        /// update that has already been applied.
        /// </summary>
        private void DeleteFile(string filePath)
        {
            if (File.Exists(filePath))
            {
                try
                {
                    File.Delete(filePath);
                }
                catch
                { }
            }
        }
    }
}
