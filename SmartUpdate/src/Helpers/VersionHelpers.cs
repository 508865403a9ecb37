/*
 * Finds the terminal data folder for a given install directory. It scans subfolders of the
 * terminal directory under roaming application data, skipping Common, Community and Help. It
 * returns the first folder whose origin.txt names that install directory. Any failure, or no
 * match, yields null, which UpdateForm replaces with the install directory.
 */
using NLog;
using System;
using System.IO;

namespace SmartOrders.SmartUpdate.Helpers
{
    static class VersionHelpers
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Exceptions are logged and turned into null, so callers need only a null check.
        /// </summary>
        public static string GetDataDirectory(string originDirectory)
        {
            try
            {
                var terminalDirectory = GetTerminalDirectory();
                if (!terminalDirectory.Exists)
                {
                    return null;
                }
                return DiscoverFenroVexDirectory(terminalDirectory, originDirectory);
            }
            catch (Exception exn)
            {
                log.Error("Error while discovering data directory. Exn: " + exn);
                return null;
            }
        }

        private static DirectoryInfo GetTerminalDirectory()
        {
            return new DirectoryInfo(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"MetaQuotes/Terminal/"));
        }

        private static string DiscoverFenroVexDirectory(DirectoryInfo terminalDirectory, string originDirectory)
        {
            // Folders with these three names, compared case-insensitively, are never treated as
            // per-install data folders.
            var isNotCommonStandardDirectory = new Func<DirectoryInfo, bool>(di =>
                !di.Name.Equals("Common", StringComparison.OrdinalIgnoreCase)
                && !di.Name.Equals("Community", StringComparison.OrdinalIgnoreCase)
                && !di.Name.Equals("Help", StringComparison.OrdinalIgnoreCase));

            // If several folders match, enumeration order decides which one is returned.
            foreach (var dir in terminalDirectory.EnumerateDirectories())
            {
                if (isNotCommonStandardDirectory(dir) && IsDirectoryLinkedWithFenroVexTrader(dir, originDirectory))
                {
                    return dir.FullName;
                }
            }
            return null;
        }

        private static bool IsDirectoryLinkedWithFenroVexTrader(DirectoryInfo dir, string originDirectory)
        {
            try
            {
                var originFilePath = Path.Combine(dir.FullName, "origin.txt");
                if (File.Exists(originFilePath))
                {
                    string originContent = null;
                    // origin.txt is read as UTF-16 (Encoding.Unicode); content in another encoding
                    // will not match.
                    using (StreamReader sr = new StreamReader(originFilePath, System.Text.Encoding.Unicode))
                    {
                        originContent = sr.ReadToEnd();
                    }

                    // The comparison is ordinal and case-sensitive after trimming backslashes at
                    // both ends, so C:\App\ matches C:\App but c:\app does not. Any read error
                    // counts as no match.
                    return originContent.Trim('\\').Equals(originDirectory.Trim('\\'));
                }

                return false;
            }
            catch
            {
                return false;
            }
        }
    }
}
