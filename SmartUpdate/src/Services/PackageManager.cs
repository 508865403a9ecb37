/*
 * Reads and unpacks zip update packages. GetPackageInfo parses the package's PackageInfo.xml entry
 * into a PackageInfo, and the extract methods write entries under the root or data directory given
 * at construction. Every write goes through GetDestinationPath, which resolves the target to a
 * full path and refuses any target that leaves its base directory. Public methods catch all
 * exceptions, log them and report failure as false or null. CreateZip and Extract(string, string)
 * are static and work only on the paths passed to them.
 */
using NLog;
using SmartOrders.SmartUpdate.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;

namespace SmartOrders.SmartUpdate.Services
{
    /// <summary>
    /// Klasa odpowiedzialna za rozpakowywanie i wczytywanie informacji o pakiecie.
    /// </summary>
    internal class PackageManager
    {
        #region Private members

        /// <summary>
        /// Compared with the whole entry name, so only a PackageInfo.xml at the archive root is
        /// found, not one inside a folder.
        /// </summary>
        private const string PackageFile = "PackageInfo.xml";

        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        private readonly string packagePath;

        private readonly string rootDirectory;

        /// <summary>
        /// Target for package records that carry an absolute path; see the second branch of
        /// Extract(PackageInfo).
        /// </summary>
        private readonly string rootDataDirectory;

        #endregion

        /// <summary>
        /// Klasa odpowiedzialna za obsługę pakietów aktualizacji.
        /// </summary>
        /// <param name="packagePath">Ścieżka do pakietu aktualizacji.</param>
        /// <param name="rootDirectory">Ścieżka do katalogu głównego.</param>
        /// <param name="rootDataDirectory">Ścieżka do katalogu z danyni.</param>
        public PackageManager(string packagePath, string rootDirectory, string rootDataDirectory)
        {
            this.packagePath = packagePath;
            this.rootDirectory = rootDirectory;
            this.rootDataDirectory = rootDataDirectory;
        }

        /// <summary>
        /// Pobiera informację o pakiecie z pliku <see cref="PackageFile">PackageInfo.xml</see>.
        /// </summary>
        public PackageInfo GetPackageInfo()
        {
            try
            {
                // Thrown inside the try, so a missing package is logged and ends in null like any
                // other failure.
                if (!File.Exists(packagePath))
                    throw new FileNotFoundException(packagePath);

                using (ZipArchive archive = ZipFile.OpenRead(packagePath))
                {
                    foreach (ZipArchiveEntry entry in archive.Entries)
                    {
                        if (entry.FullName.Equals(PackageFile, StringComparison.OrdinalIgnoreCase))
                        {
                            PackageInfo packageInfo = new PackageInfo(rootDirectory);

                            using (Stream stream = entry.Open())
                            using (StreamReader reader = new StreamReader(stream))
                            {
                                // The first matching entry decides the result: if LoadInfo returns
                                // false the method returns null, and no later entry is tried.
                                return packageInfo.LoadInfo(XDocument.Load(reader)) ? packageInfo : null;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                log.Debug("Error while reading PackageInfo file.");
                log.Error(ex.Message);
                log.Error(ex.StackTrace);
            }

            // Reached on error or when no entry is named PackageInfo.xml.
            return null;
        }

        /// <summary>
        /// Rozpakowuje pliki pakietu aktualizacji wymagające określonego działania, takiego jak Dodaj, Zastąp, Usuń.
        /// </summary>
        /// <param name="packageInfo">Informacja o pakiecie.</param>
        /// <returns>Wynik operacji.</returns>
        public bool Extract(PackageInfo packageInfo)
        {
            try
            {
                // These argument and file checks throw inside the try, so they are logged and
                // returned as false like extraction errors.
                if (packageInfo == null)
                    throw new ArgumentNullException(nameof(packageInfo));

                if (packageInfo.Files == null)
                    throw new ArgumentException($"{nameof(packageInfo)}.{nameof(packageInfo.Files)}");

                if (!File.Exists(packagePath))
                    throw new FileNotFoundException(packagePath);

                using (ZipArchive archive = ZipFile.OpenRead(packagePath))
                {
                    foreach (var entry in archive.Entries)
                    {
                        // Only the platform separator marks a directory entry here, and both
                        // branches below skip such entries.
                        bool isDirectory = entry.FullName.EndsWith(Path.DirectorySeparatorChar.ToString());

                        // Wyciąganie plików, które są do dodania do katalogu głównego MF
                        if (!isDirectory && packageInfo.Files.Exists(f => f.Name == Path.GetFileName(entry.FullName) && f.Action == FileAction.Add && f.RelativePath != null && f.AbsolutePath == null))
                        {
                            // The first record that matches on file name and Add action, has a
                            // relative path and has no absolute path decides the target. The
                            // entry's folder inside the zip is dropped and RelativePath is used
                            // instead. Example: entry lib/x/a.dll with RelativePath bin goes to
                            // <root>\bin\a.dll.
                            PackageFile file = packageInfo.Files.First(f => f.Name == Path.GetFileName(entry.FullName) && f.Action == FileAction.Add && f.RelativePath != null && f.AbsolutePath == null);
                            string destinationPath = GetDestinationPath(rootDirectory, Path.Combine(rootDirectory, file.RelativePath, Path.GetFileName(entry.FullName)));
                            // The record's folder is created first because ExtractToFile does not
                            // create missing directories; an existing file is overwritten.
                            Directory.CreateDirectory(Path.GetDirectoryName(destinationPath));
                            entry.ExtractToFile(destinationPath, true);
                        }

                        // Wyciąganie plików, które są do dodania do katalogu z danymi
                        if (!isDirectory && packageInfo.Files.Exists(f => f.Name == Path.GetFileName(entry.FullName) && f.Action == FileAction.Add && f.AbsolutePath != null))
                        {
                            // Records with an absolute path send the entry to the data directory,
                            // keeping the entry's full zip path; leading and trailing backslashes
                            // are trimmed from the directory first. The two checks are
                            // independent, so an entry that satisfies both is extracted to both
                            // places.
                            var dataDirectory = rootDataDirectory.Trim('\\');
                            var destinationPath = GetDestinationPath(dataDirectory, Path.Combine(dataDirectory, entry.FullName));
                            Directory.CreateDirectory(Path.GetDirectoryName(destinationPath));
                            entry.ExtractToFile(destinationPath, true);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                log.Debug("Error while extracting zip file.");
                log.Error(ex.Message);
                log.Error(ex.StackTrace);
                return false;
            }

            // Also true when no entry matched any record.
            return true;
        }

        /// <summary>
        /// Rozpakowuje plik aktualizatora znajdujący się w pakiecie.
        /// </summary>
        /// <param name="packageInfo">Informacja o pakiecie.</param>
        /// <returns>Wynik operacji.</returns>
        public bool ExtractUpdateFile(PackageInfo packageInfo)
        {
            try
            {
                if (packageInfo == null)
                    throw new ArgumentNullException(nameof(packageInfo));

                if (packageInfo.SmartUpdateFile == null)
                    throw new ArgumentException($"{nameof(packageInfo)}.{nameof(packageInfo.SmartUpdateFile)}");

                if (!File.Exists(packagePath))
                    throw new FileNotFoundException(packagePath);

                using (ZipArchive archive = ZipFile.OpenRead(packagePath))
                {
                    foreach (var entry in archive.Entries)
                    {
                        // The name comparison is exact and case-sensitive; the first file entry
                        // with that name is extracted under its full zip path, and the method
                        // returns at once.
                        if (!entry.FullName.EndsWith(Path.DirectorySeparatorChar.ToString()) &&
                            packageInfo.SmartUpdateFile.Name.Equals(Path.GetFileName(entry.FullName)))
                        {
                            var destinationPath = GetDestinationPath(rootDirectory, Path.Combine(rootDirectory, entry.FullName));
                            // No directory is created here, so the entry's folder must already
                            // exist under the root.
                            entry.ExtractToFile(destinationPath, true);
                            return true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                log.Debug("Error while extracting zip file.");
                log.Error(ex.Message);
                log.Error(ex.StackTrace);
            }

            // False on error or when the package has no entry with that name.
            return false;
        }

        /// <summary>
        /// Rozpakowuje pliki znajdujące się w pakiecie do katalogu głównego.
        /// </summary>
        /// <returns>Wynik operacji.</returns>
        public bool Extract()
        {
            try
            {
                if (!File.Exists(packagePath))
                    throw new FileNotFoundException(packagePath);

                using (ZipArchive archive = ZipFile.OpenRead(packagePath))
                {
                    foreach (var entry in archive.Entries)
                    {
                        // Both separator kinds are checked, so directory entries written with / or
                        // \ are skipped.
                        if (!entry.FullName.EndsWith(Path.DirectorySeparatorChar.ToString()) &&
                            !entry.FullName.EndsWith(Path.AltDirectorySeparatorChar.ToString(), StringComparison.Ordinal))
                        {
                            // Each entry keeps its zip path below the root and overwrites an
                            // existing file; folders are not created here and must already exist.
                            var destinationPath = GetDestinationPath(rootDirectory, Path.Combine(rootDirectory, entry.FullName));
                            entry.ExtractToFile(destinationPath, true);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                log.Debug("Error while extracting zip file.");
                log.Error(ex.Message);
                log.Error(ex.StackTrace);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Tworzy nowy plik archiwum .zip na podstawie listy plików.
        /// </summary>
        /// <param name="files">Lista ze ścieżkami plików.</param>
        /// <param name="packagePath">Nazwa i ścieżka dostępu do archiwum.</param>
        /// <param name="substringToReplace">
        /// Cześć ścieżki dostępu do plików w liście files, która zostanie usunięta.
        /// </param>
        /// <returns>Wynik operacji.</returns>
        public static bool CreateZip(List<string> files, string packagePath, string substringToReplace)
        {
            try
            {
                // A null list throws inside the try and so returns false.
                if(files == null)
                    throw new ArgumentNullException(nameof(files));

                using (ZipArchive archive = ZipFile.Open(packagePath, ZipArchiveMode.Create))
                {
                    foreach (string filePath in files)
                    {
                        // Paths that do not exist are skipped without notice, so the archive may
                        // hold fewer entries than the list.
                        if (File.Exists(filePath))
                        {
                            var fileName = Path.GetFileName(filePath);
                            // Strips the file name, removes substringToReplace, trims leading
                            // slashes and re-appends the name. Example: C:\build\out\bin\a.dll
                            // with C:\build\out gives C:\build\out\bin\, then \bin\, then bin\,
                            // and finally the entry bin\a.dll.
                            var entryName = Path.Combine(filePath.Replace(fileName, string.Empty).Replace(substringToReplace, string.Empty).TrimStart('\\', '/'), fileName);

                            archive.CreateEntryFromFile(filePath, entryName);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                log.Debug("Error while creating zip file.");
                log.Error(ex.Message);
                log.Error(ex.StackTrace);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Rozpakowuje archiwum .zip.
        /// </summary>
        /// <returns>Wynik operacji.</returns>
        public static bool Extract(string packagePath, string rootDirectory)
        {
            try
            {
                if (!File.Exists(packagePath))
                    throw new FileNotFoundException(packagePath);

                using (ZipArchive archive = ZipFile.OpenRead(packagePath))
                {
                    foreach (var entry in archive.Entries)
                    {
                        // Same rules as the instance Extract(): file entries only, each keeping
                        // its full zip path under rootDirectory and overwriting any existing file.
                        if (!entry.FullName.EndsWith(Path.DirectorySeparatorChar.ToString()) &&
                            !entry.FullName.EndsWith(Path.AltDirectorySeparatorChar.ToString(), StringComparison.Ordinal))
                        {
                            var destinationPath = GetDestinationPath(rootDirectory, Path.Combine(rootDirectory, entry.FullName));
                            entry.ExtractToFile(destinationPath, true);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                log.Debug("Error while extracting zip file.");
                log.Error(ex.Message);
                log.Error(ex.StackTrace);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Guards every extraction: combinedPath must resolve inside baseDirectory, or an
        /// IOException is thrown, which each caller logs and turns into failure. An empty or null
        /// base means the current directory.
        /// </summary>
        private static string GetDestinationPath(string baseDirectory, string combinedPath)
        {
            string basePath = Path.GetFullPath(string.IsNullOrEmpty(baseDirectory) ? "." : baseDirectory);
            // The trailing separator stops a sibling folder with the same prefix from passing.
            // With base C:\app, the path C:\app2\a.dll does not start with C:\app\ and is refused.
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
                basePath += Path.DirectorySeparatorChar;

            // GetFullPath collapses .. segments, so an entry ..\a.dll under C:\app becomes
            // C:\a.dll and fails the check below. Case is ignored in that check.
            string destinationPath = Path.GetFullPath(combinedPath);
            if (!destinationPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
                throw new IOException("Entry is outside of the target directory: " + combinedPath);

            return destinationPath;
        }
    }
}
