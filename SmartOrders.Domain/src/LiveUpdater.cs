/*
 * Checks a remote update descriptor and fetches the update package when the descriptor lists a
 * newer version than the locally installed assembly. In the automatic path, started by BeginUpdate
 * with a UI dispatcher, the user is asked on the UI thread whether to update. On yes, the package
 * downloads on a worker task, the updater executable is extracted from it, and the updater is
 * launched with this process's id and the package path. In the manual path, Update downloads into
 * a directory the caller chooses and passes the file to a callback the caller supplies. The parsed
 * UpdateInfo is kept on the instance, and GetUpdateInfoFile must fill it before any package URI is
 * read.
 */
using NLog;
using SmartOrders.Domain.Tools;
using SmartOrders.Domain.Update;
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using System.Xml.Linq;

namespace SmartOrders.Domain
{
    public class LiveUpdater : ILiveUpdater
    {
        /// <summary>
        /// Stays at 0.0 when neither assembly file is found, so any published version then counts
        /// as newer.
        /// </summary>
        private readonly Version CurrentVersion = new Version();
        private readonly ISOConfig soConfig;
        /// <summary>
        /// Filled in place by GetUpdateInfoFile; every later step reads its PackageUri and
        /// NewestVersion.
        /// </summary>
        private UpdateInfo updateInfo;
        /// <summary>
        /// Set on each Update call to whether a dispatcher was given, which selects the path that
        /// asks the user on the UI thread.
        /// </summary>
        private bool autoUpdate;
        
        public LiveUpdater(ISOConfig soConfig)
        {
            this.soConfig = soConfig;

            // The version comes from the assembly beside this one first, and from the fixed
            // install path under the 32-bit Program Files folder only if that file is missing.
            var mfxProgramFilesPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), @"mForex Trader\SmartOrders.dll");
            var sourceDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            var soDLLInCurrentDirectory = Path.Combine(sourceDirectory, "SmartOrders.dll");
            if (File.Exists(soDLLInCurrentDirectory))
            {
                CurrentVersion = AssemblyName.GetAssemblyName(soDLLInCurrentDirectory).Version;
            }
            else if (File.Exists(mfxProgramFilesPath))
            {
                CurrentVersion = AssemblyName.GetAssemblyName(mfxProgramFilesPath).Version;
            }

            updateInfo = new UpdateInfo();
        }
        private string UpdatePackagePath
        {
            get
            {
                if (updateInfo == null)
                    return null;

                // new Uri throws if PackageUri is null or not an absolute URI.
                var uri = new Uri(updateInfo.PackageUri);
                var updatePackagePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"experts\files\", Path.GetFileName(uri.LocalPath));
               

                var directory = Path.GetDirectoryName(updatePackagePath);
                if (!Directory.Exists(directory))
                    Directory.CreateDirectory(directory);

                return updatePackagePath;
            }
        }
        /// <summary>
        /// Returns at once if a matching updater process is already running; otherwise runs the
        /// update on a thread-pool task and does not wait for it.
        /// </summary>
        public void BeginUpdate(Dispatcher dispatcher)
        {

            log.Debug("Begining update");
            if (IsLiveUpdateRunning())
                return;
            // The faulted-only continuation reads t.Exception, which marks a failure as observed
            // instead of leaving it unobserved on the task.
            Task.Factory.StartNew(() => Update(dispatcher, null, null)).ContinueWith(t =>
           {
               AggregateException aggregateException = t.Exception;
           }, TaskContinuationOptions.OnlyOnFaulted);


        }
        /// <summary>
        /// Synchronous manual path: with no dispatcher, the new package is saved into
        /// updatePackageDirectory, its path is passed to updateFiles, and that callback's result is
        /// returned.
        /// </summary>
        public UpdateResult Update(Func<string, UpdateResult> updateFiles, string updatePackageDirectory)
        {
            return Update(null, updateFiles, updatePackageDirectory);
        }
        private UpdateResult Update(Dispatcher dispatcher, Func<string, UpdateResult> updateFiles, string updatePackageDirectory)
        {
            log.Info("In the update method");
            autoUpdate = dispatcher != null;
            // When the descriptor cannot be fetched or parsed, nothing else runs and None is
            // returned.
            if (GetUpdateInfoFile())
            {
                if (autoUpdate && CurrentVersion < updateInfo.NewestVersion)
                {
                    log.Info("ConfirmUpdating");
                    ConfirmUpdating(dispatcher);
                }
                else if (CurrentVersion < updateInfo.NewestVersion)
                {
                    var uri = new Uri(updateInfo.PackageUri);
                    // Only the file name from the URI is kept, so the server's folder layout does
                    // not shape the local one.
                    var updatePackagePath = Path.Combine(updatePackageDirectory, Path.GetFileName(uri.LocalPath));
                    if (DownloadUpdatePackage(updatePackagePath))
                    {
                        return updateFiles(updatePackagePath);
                    }
                }
            }

            return UpdateResult.None;
        }

        /// <summary>
        /// Fetches the descriptor at the configured URI and parses it into updateInfo. Returns true
        /// only when the helper returned a response and LoadInfo succeeded; any exception while
        /// reading is logged and gives false, and the response is closed either way.
        /// </summary>
        private bool GetUpdateInfoFile()
        {
            HttpWebResponse response = null;
            if (WebRequestHelper.TryGetResponse(soConfig.LiveUpdateSettings.UpdateInfoUri, out response))
            {

                try
                {
                    log.Debug(string.Format("Loading information"));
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
                    log.Debug(string.Format("Finally block when reading update info file"));
                    if (response != null)
                        response.Close();
                }
            }
            return false;
        }
        /// <summary>
        /// Streams the package at updateInfo.PackageUri to the given path in 4096-byte chunks until
        /// Read returns 0, and FileMode.Create overwrites an existing file. Returns true only when
        /// the whole copy finished; errors are logged and give false.
        /// </summary>
        private bool DownloadUpdatePackage(string updatePackagePath)
        {
            HttpWebResponse response = null;
            if (WebRequestHelper.TryGetResponse(updateInfo.PackageUri, out response))
            {
                try
                {
                    using (var fileStream = new FileStream(updatePackagePath, FileMode.Create))
                    {
                        var stream = response.GetResponseStream();

                        var downloadBuffer = new byte[4096];
                        var readBytes = stream.Read(downloadBuffer, 0, downloadBuffer.Length);
                        while (readBytes > 0)
                        {
                            fileStream.Write(downloadBuffer, 0, readBytes);
                            readBytes = stream.Read(downloadBuffer, 0, downloadBuffer.Length);
                        }

                        fileStream.Close();
                        stream.Close();
                    }
                    return true;
                }
                catch(Exception ex)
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

        /// <summary>
        /// Does nothing unless the updater executable exists in the base directory, since that
        /// executable is what finally applies the package.
        /// </summary>
        private void ConfirmUpdating(Dispatcher dispatcher)
        {
            log.Debug("ConfirmUpdating");
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SmartUpdate.exe");
            if (File.Exists(file))
            {
                // The prompt is posted at Background priority so the caller is not held up; this
                // lambda runs on the dispatcher's thread.
                dispatcher.BeginInvoke(new Action(() =>
                {
                    log.Debug("Showing update window");

                    string caption = "Smart Update";
                    string text = $"Wykryto najnowszą wersję ({updateInfo.NewestVersion}) aplikacji Smart Orders. Czy chcesz rozpocząć proces aktualizacji?";

                    MessageBoxResult msgResult = MessageBoxResult.None;
                    bool messageFound = false;
                    // Retries every 2 seconds until the dialog library reports the box as shown;
                    // msgResult holds the user's answer only after that.
                    while (!messageFound)
                    {
                        System.Threading.Thread.Sleep(2000);
                        messageFound = BelvaNex.Forex.Windows.Controls.BreDialogBox.TryShow(text,
                                                                                             caption,
                                                                                             BelvaNex.Forex.Windows.Controls.BreDialogBoxButton.YesNo,
                                                                                             BelvaNex.Forex.Windows.Controls.BreDialogBoxIcon.Question,
                                                                                             MessageBoxResult.Yes,
                                                                                             out msgResult);
                    }

                    if (msgResult == MessageBoxResult.Yes)
                    {
                        log.Debug("Trying to download");
                        var marquee = BelvaNex.Forex.Windows.Controls.BreDialogBox.ShowMarquee("Pobieranie danych... Proszę czekać.", "Smart Update");
                        bool? downloadResult = null;
                        // The download runs on a worker task. The continuation is scheduled on the
                        // synchronization context captured here, the dispatcher's thread, so
                        // hiding the marquee and showing dialogs happen there.
                        Task.Factory.StartNew(() => downloadResult = DownloadUpdatePackage(UpdatePackagePath)).ContinueWith(t =>
                        {
                            marquee.Hide();
                            // If the task faulted before assigning a result, for example because
                            // UpdatePackagePath threw, success is judged by whether the task
                            // carries an exception.
                            if (!downloadResult.HasValue) downloadResult = (t.Exception == null);

                            if (downloadResult.Value)
                            {
                                // Extraction comes first so that the executable launched next is
                                // the one shipped in the package.
                                UpdateSmartUpdate();
                                RunSmartUpdate();
                            }
                            else
                            {
                                text = $"Błąd podczas pobierania danych. Proces aktualizacji zostanie przerwany.";
                                BelvaNex.Forex.Windows.Controls.BreDialogBox.Show(text, caption, BelvaNex.Forex.Windows.Controls.BreDialogBoxButton.OK, BelvaNex.Forex.Windows.Controls.BreDialogBoxIcon.Error);
                            }
                        }, TaskScheduler.FromCurrentSynchronizationContext());
                    }
                }), DispatcherPriority.Background);
            }
        }

        /// <summary>
        /// Builds a PackageManager over the downloaded package, the base directory and its data
        /// directory, then extracts the updater file the package names. GetPackageInfo sits outside
        /// the try, so its errors reach the caller. Extraction errors are only logged, so
        /// RunSmartUpdate still runs afterwards.
        /// </summary>
        private void UpdateSmartUpdate()
        {
            var packageManager = new PackageManager(UpdatePackagePath, AppDomain.CurrentDomain.BaseDirectory, VersionHelpers.GetDataDirectory(AppDomain.CurrentDomain.BaseDirectory));
            var updatePackage = packageManager.GetPackageInfo();

            try
            {
                packageManager.ExtractUpdateFile(updatePackage);
            }
            catch
            {
                log.Error("Error while extracting update file");
            }
        }
        private void RunSmartUpdate()
        {
            var fileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SmartUpdate.exe");

            var uri = new Uri(updateInfo.PackageUri);

            ProcessStartInfo psi = new ProcessStartInfo();
            psi.FileName = fileName;
            psi.Arguments = "-p " + Process.GetCurrentProcess().Id.ToString() + " -d \"" + UpdatePackagePath + "\"";
            Process.Start(psi);
        }

        /// <summary>
        /// Returns true if any process with the fixed name has a main module path containing the
        /// fixed marker, ignoring case. Reading MainModule can throw for processes this one cannot
        /// inspect, so those are skipped; any other failure makes the answer false.
        /// </summary>
        private static bool IsLiveUpdateRunning()
        {
            try
            {
                log.Debug("Checking if live update is running");
                var processes = Process.GetProcessesByName("LiveUpdate");
                foreach (var process in processes)
                {
                    try
                    {
                        if (process.MainModule.FileName.IndexOf("MetaQuotes", StringComparison.OrdinalIgnoreCase) >= 0)
                            return true;
                    }
                    catch
                    {
                    }
                }
            }
            catch {}
            return false;
        }

        private static readonly Logger log = LogManager.GetCurrentClassLogger();
    }
}
