/*
 * Finds the data folder of a terminal installation that is linked to a given origin directory.
 * GetDataDirectory builds a fixed root under the roaming application-data folder.
 * DiscoverMForexDirectory walks the root's child folders and asks
 * IsDirectoryLinkedWithMForexTrader whether each folder's origin.txt names the requested origin.
 * The first folder that matches is returned, and null means no folder was found.
 */
using System;
using System.IO;
using System.Text;
using NLog;
using BelvaNex.NativeLib;

namespace SmartOrders.Domain.Update
{
    public static class VersionHelpers
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Returns directory of MTF
        /// </summary>
        public static string GetDataDirectory(string originDirectory)
        {
            try
            {
                var terminalDirectory = GetTerminalDirectory();
                // If the root folder does not exist, the method returns null without scanning
                // anything.
                if (!terminalDirectory.Exists) return null;

                return DiscoverMForexDirectory(terminalDirectory, originDirectory);
            }
            catch (Exception ex)
            {
                // Errors while enumerating folders, such as access being denied, end up here, so
                // the caller receives null instead of an exception.
                log.Error("Error while discovering data directory. Exn: " + ex);
                return null;
            }
        }

        /// <summary>
        /// Returns default terminal directory of MTF
        /// </summary>
        private static DirectoryInfo GetTerminalDirectory()
        {
            var appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            return new DirectoryInfo(Path.Combine(appData, "MetaQuotes/Terminal/"));
        }

        private static string DiscoverMForexDirectory(DirectoryInfo terminalDirectory, string originDirectory)
        {
            // Folder names are compared case-insensitively, and folders named Common, Community or
            // Help are never checked for origin.txt.
            Func<DirectoryInfo, bool> isUseful = di => !di.Name.Equals("Common", StringComparison.OrdinalIgnoreCase)
                                                        && !di.Name.Equals("Community", StringComparison.OrdinalIgnoreCase)
                                                        && !di.Name.Equals("Help", StringComparison.OrdinalIgnoreCase);

            // Enumeration order comes from the file system, so if two folders name the same
            // origin, whichever is enumerated first is returned.
            foreach (var directoryInfo in terminalDirectory.EnumerateDirectories())
            {
                if (!isUseful(directoryInfo)) continue;

                if (IsDirectoryLinkedWithMForexTrader(directoryInfo, originDirectory))
                {
                    return directoryInfo.FullName;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns true if a mf is linked to a terminal
        /// </summary>
        private static bool IsDirectoryLinkedWithMForexTrader(DirectoryInfo dir, string originDirectory)
        {
            try
            {
                var originFileName = Path.Combine(dir.FullName, "origin.txt");
                if (File.Exists(originFileName))
                {
                    var origin = string.Empty;
                    // The file is read as UTF-16 (Encoding.Unicode).
                    using (var streamReader = new StreamReader(originFileName, Encoding.Unicode))
                        origin = streamReader.ReadToEnd();

                    // Backslashes are trimmed from both ends of both strings, so a file containing
                    // "C:\T\" matches an origin of "C:\T". The comparison is ordinal and
                    // case-sensitive.
                    return origin.Trim('\\').Equals(originDirectory.Trim('\\'));
                }

                return false;
            }
            catch
            {
                // Any failure, including a null originDirectory making Trim throw, counts as "not
                // linked", so the scan moves on to the next folder.
                return false;
            }
        }
    }
}
