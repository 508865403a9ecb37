/*
 * Fetches a remote update description and, when it announces a newer version than the locally
 * installed assembly, downloads the package and hands its path to a caller-supplied installer.
 * Update drives the sequence: GetUpdateInfoFile fills the shared updateInfo, whose version and
 * package URI are then used for the comparison and by DownloadUpdatePackage, so the info must be
 * loaded first. Network and parse errors are logged and turn into a None result.
 */
using NLog;
using SmartOrders.SmartUpdate.Config;
using SmartOrders.SmartUpdate.Helpers;
using SmartOrders.SmartUpdate.Model;
using System;
using System.IO;
using System.Net;
using System.Reflection;
using System.Xml.Linq;

namespace SmartOrders.SmartUpdate.Services
{
    internal class LiveUpdater : ILiveUpdater
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        private readonly ISOConfig soConfig;

        /// <summary>
        /// Stays 0.0 when neither assembly file is found, so any announced version counts as newer.
        /// </summary>
        private readonly Version CurrentVersion = new Version();


        private UpdateInfo updateInfo;

        public LiveUpdater(ISOConfig soConfig)
        {
            this.soConfig = soConfig;
            // The assembly next to the updater takes precedence over the copy in the fixed folder
            // under Program Files (x86).
            var smartOrdersFileAppDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SmartOrders.dll");
            var smartOrdersFileCommonDir = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86),
                @"fenroVex Trader\SmartOrders.dll");

            if (File.Exists(smartOrdersFileAppDir))
            {
                CurrentVersion = AssemblyName.GetAssemblyName(smartOrdersFileAppDir).Version;
            }
            else if (File.Exists(smartOrdersFileCommonDir))
            {
                CurrentVersion = AssemblyName.GetAssemblyName(smartOrdersFileCommonDir).Version;
            }

            updateInfo = new UpdateInfo();
        }

        public void ReloadConfig()
        {
            soConfig.Reload();
        }

        public UpdateResult Update(Func<string, UpdateResult> updateFiles, string updatePackageDirectory)
        {
            log.Info("In the update method");
            if (GetUpdateInfoFile())
            {
                if (CurrentVersion < updateInfo.NewestVersion)
                {
                    var packageUri = new Uri(updateInfo.PackageUri);
                    // The local file name comes from the URI path, e.g. a path of /files/pkg.zip
                    // saves to pkg.zip inside updatePackageDirectory.
                    string updatePackagePath = Path.Combine(updatePackageDirectory, Path.GetFileName(packageUri.LocalPath));

                    if (DownloadUpdatePackage(updatePackagePath))
                        return updateFiles(updatePackagePath);
                }
            }
            // None covers no newer version, unreadable info and a failed download; otherwise the
            // installer callback's result is returned unchanged.
            return UpdateResult.None;
        }

        private bool GetUpdateInfoFile()
        {
            HttpWebResponse response = null;

            if (WebRequestHelper.TryGetResponse(soConfig.LiveUpdateSettings.UpdateInfoUri, out response))
            {
                try
                { 
                    log.Debug("Loading information");
                    // The response stream is parsed as XML and LoadInfo decides success; a parse
                    // exception is logged and yields false.
                    return updateInfo.LoadInfo(XDocument.Load(response.GetResponseStream()));
                }
                catch (Exception ex)
                {
                    log.Debug("Error while loading UpdateInfo stream");
                    log.Error(ex.Message);
                    log.Error(ex.StackTrace);
                }
                finally
                {
                    log.Debug("Finally block when reading update info file");
                    // Runs on every path once a response was obtained, including the early return
                    // from LoadInfo.
                    if (response != null)
                        response.Close();
                }
            }

            return false;
        }

        private bool DownloadUpdatePackage(string updatePackagePath)
        {
            HttpWebResponse response = null;

            if (WebRequestHelper.TryGetResponse(updateInfo.PackageUri, out response))
            {
                try
                {
                    // FileMode.Create overwrites any existing file at the path.
                    using (var writer = new FileStream(updatePackagePath, FileMode.Create))
                    {
                        Stream reader = response.GetResponseStream();

                        byte[] buffer = new byte[4096];
                        // Copies in 4096-byte chunks until Read returns 0, which marks the end of
                        // the response stream.
                        int length = reader.Read(buffer, 0, buffer.Length);

                        while (length > 0)
                        {
                            writer.Write(buffer, 0, length);
                            length = reader.Read(buffer, 0, buffer.Length);
                        }

                        writer.Close();
                        reader.Close();
                    }

                    return true;
                }
                catch (Exception ex)
                {
                    log.Debug("Error while downloading package");
                    log.Error(ex.Message);
                    log.Error(ex.StackTrace);
                }
                finally
                {
                    if (response != null)
                        response.Close();
                }
            }

            return false;
        }
    }
}
