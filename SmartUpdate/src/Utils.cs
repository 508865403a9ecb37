/*
 * Static helpers used to find, stop and restart the terminal executable, detect a running process
 * named LiveUpdate, test file permissions and locks, read the install path from the registry and
 * relaunch elevated. Terminal instances are matched by process name plus the folder of their
 * executable. Most helpers catch exceptions and report them through return values or not at all,
 * so callers get false, null or no effect instead of an exception.
 */
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Windows.Forms;

namespace SmartOrders.SmartUpdate
{
    public static class Utils
    {
        public static void RunFenroVexTrader(string directory)
        {
            // Starts the executable without waiting for it; does nothing when the file is missing.
            string exe = Path.Combine(directory, "terminal.exe");

            if (File.Exists(exe))
            {
                Process.Start(exe);
            }
        }

        public static void KillProcess(int processId)
        {
            try
            {
                // GetProcessById throws for an unknown id and Kill for an exited process; both are
                // swallowed, and the wait gives up after 10 seconds.
                Process foundProcess = Process.GetProcessById(processId);
                foundProcess.Kill();
                foundProcess.WaitForExit(10000);
            }
            catch { }
        }

        public static bool IsFenroVexTraderRunning(string directory)
        {
            string updaterCaption = "Smart Update";
            string message = "W celu dokonania aktualizacji należy zamknąć aplikację fenroVex Trader.";

            Process[] processes = Process.GetProcessesByName("terminal");

            foreach (Process process in processes)
            {
                try
                {
                    // Folders are compared case-sensitively after trimming trailing backslashes,
                    // so C:\App\ matches C:\App but c:\app does not.
                    if (directory.TrimEnd('\\') == Directory.GetParent(process.MainModule.FileName).FullName.TrimEnd('\\'))
                    {
                        MessageBox.Show(message, updaterCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return true;
                    }
                }
                catch 
                {
                    // A process whose module path cannot be read is counted as a running instance
                    // from this folder, so the caller stops.
                    MessageBox.Show(message, updaterCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Stops the first terminal process from the given folder and returns true once KillProcess
        /// was called for it; KillProcess hides its own failures, so true means a match was found.
        /// Processes whose module can't be read are skipped.
        /// </summary>
        public static bool TryKillFenroVexTrader(string directory)
        {
            Process[] processes = Process.GetProcessesByName("terminal");

            foreach (Process process in processes)
            {
                try
                {
                    if (directory.TrimEnd('\\') == Directory.GetParent(process.MainModule.FileName).FullName.TrimEnd('\\'))
                    {
                        KillProcess(process.Id);
                        return true;
                    }
                }
                catch { }
            }

            return false;
        }

        public static bool IsLiveUpdateRunning()
        {
            try
            {
                Process[] processes = Process.GetProcessesByName("LiveUpdate");

                foreach (Process process in processes)
                {
                    try
                    {
                        // Only processes whose executable path contains the fixed text, ignoring
                        // case, count; unreadable ones are skipped, and the outer try covers the
                        // enumeration itself.
                        if (process.MainModule.FileName.IndexOf("MetaQuotes", StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            string updaterCaption = "Smart Update";
                            string message = "Wykryto uruchomiony program LiveUpdate"; 
                            MessageBox.Show(message, updaterCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            return true;
                        }
                    }
                    catch { }
                }
            }
            catch { }

            return false;
        }

        public static void RestartWithAdminRights(params string[] args)
        {
            // When the identity already holds the Administrator role, a warning is shown and the
            // process exits without relaunching; otherwise it relaunches itself through the runas
            // verb.
            if (new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator))
            {
                MessageBox.Show("Użytkownik nie posiada praw do modyfikacji wymaganych plików.", "Smart Update", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                Environment.Exit(0);
                return;
            }

            ProcessStartInfo psi = new ProcessStartInfo();
            psi.UseShellExecute = true;
            psi.WorkingDirectory = Environment.CurrentDirectory;
            psi.FileName = Process.GetCurrentProcess().MainModule.FileName;
            psi.Verb = "runas";

            // Each argument is wrapped in double quotes and followed by a space, e.g. a and b c
            // give "a" "b c" with a trailing space.
            foreach (var arg in args)
                psi.Arguments += "\"" + arg + "\" ";

            Restart(psi);
            // The process exits whether or not the elevated copy started, since Restart swallows
            // start errors such as a declined elevation prompt.
            Environment.Exit(0);
        }

        /// <summary>
        /// Sprawdza, czy użytkownik ma określone uprawnienia do okreslonego pliku / katalogu.
        /// </summary>
        /// <param name="path">Ścieżka do pliku bądź katalogu.</param>
        /// <param name="fileSystemRight">Uprawnienia, dla których dokonujemy testu.</param>
        /// <returns>
        /// Funkcja może zwrócić trzy wartości:
        /// true, jeżeli użytkownik najnaje daane uprawnienia w kontekście podanego pliku bądź katalogu,
        /// false, jeżeli użytkownik nie ma podanych uprawnien w kontekście podanego pliku bądź katalogu,
        /// null, jeżeli wskazana ścieżka nie istnieje, lub podczas testu nastąpił wyjątek.
        /// </returns>
        public static bool? FileAccessRight(string path, FileSystemRights fileSystemRight)
        {
            // Rules for the user's SID and then for each group SID are scanned; any matching Allow
            // sets accessright and any matching Deny sets denied, so a Deny always wins and no
            // matching rule gives false. Example: user Allow Modify and group Deny Write, asked
            // for Write: Modify contains the Write bits so accessright is true, denied is also
            // true, and the result is false.
            var accessright = false;
            var denied = false;
            WindowsIdentity user = WindowsIdentity.GetCurrent();

            try
            {
                AuthorizationRuleCollection rules = null;

                // Both explicit and inherited rules are read, with identities as SIDs so they
                // compare directly to the user and group SIDs.
                if (File.Exists(path))
                    rules = new FileInfo(path).GetAccessControl().GetAccessRules(true, true, typeof(SecurityIdentifier));
                else if (Directory.Exists(path))
                    rules = new DirectoryInfo(path).GetAccessControl().GetAccessRules(true, true, typeof(SecurityIdentifier));
                else
                {
                    return null;
                }

                foreach (FileSystemAccessRule rule in rules)
                {
                    if (user.User.Equals(rule.IdentityReference))
                    {
                        if (AccessControlType.Deny.Equals(rule.AccessControlType))
                        {
                            if (ContainsRight(fileSystemRight, rule))
                                denied = true;
                        }
                        else if (AccessControlType.Allow.Equals(rule.AccessControlType))
                        {
                            if(ContainsRight(fileSystemRight, rule))
                                accessright = true;
                        }
                    }
                }

                foreach (var reference in user.Groups)
                {
                    foreach (FileSystemAccessRule rule in rules)
                    {
                        if (reference.Equals(rule.IdentityReference))
                        {
                            if (AccessControlType.Deny.Equals(rule.AccessControlType))
                            {
                                if (ContainsRight(fileSystemRight, rule))
                                    denied = true;
                            }
                            else if (AccessControlType.Allow.Equals(rule.AccessControlType))
                            {
                                if (ContainsRight(fileSystemRight, rule))
                                    accessright = true;
                            }
                        }
                    }
                }
            }
            catch
            {
                // Any exception, such as lacking permission to read the ACL, gives null.
                return null;
            }

            return accessright && !denied;
        }

        /// <summary>
        /// Sprawdza, czy plik jest używany.
        /// </summary>
        /// <param name="path">Ścieżka do pliku.</param>
        /// <returns>
        /// Funkcja może zwrócić trzy wartości:
        /// true, gdy plik jest używany.
        /// false, gdy plik nie jest używany.
        /// null, gdy wystąpił wyjątek.
        /// </returns>
        public static bool? IsFileLocked(string path)
        {
            if (File.Exists(path))
            {
                try
                {
                    // Opening with FileMode.Open requests read-write access, so any failure,
                    // including a read-only file or missing rights, reports true; null is returned
                    // only for a missing file.
                    using (FileStream fs = new FileStream(path, FileMode.Open)) { }
                }
                catch
                {
                    return true;
                }
                return false;
            }
            return null;
        }

        /// <summary>
        /// Pobiera ścieżkę do katalogu głównego z rejestru systemu.
        /// </summary>
        /// <returns>
        /// Ścieżka do katalogu głównego lub null, jeżeli wpis w rejestrze nie istnieje.
        /// </returns>
        public static string GetRootDirectoryFromRegistry()
        {
            // Reads InstallPath under a fixed key in HKEY_CURRENT_USER; a missing key or a missing
            // value both give null.
            var rootpath = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\jalmeNix Maklerski\fenroVex Trader");

            if (rootpath != null)
                return (string)rootpath.GetValue("InstallPath");

            return null;
        }

        #region MyRegion

        private static bool ContainsRight(FileSystemRights right, FileSystemAccessRule rule)
        {
            // Every requested bit must be granted: asking for ReadAndExecute against a rule
            // granting only Read gives Read, which differs, so false.
            return (right & rule.FileSystemRights) == right;
        }

        private static void Restart(ProcessStartInfo process)
        {
            try
            {
                // Start errors are swallowed so RestartWithAdminRights always reaches its exit.
                Process.Start(process);
            }
            catch { }
        }

        #endregion
    }
}
