/*
 * Reads and unpacks a zip package, and can also build one. GetPackageInfo finds a PackageInfo.xml
 * entry at the archive root and loads it into a PackageInfo. Extract(PackageInfo) and
 * ExtractUpdateFile use that object to choose which entries to write, while the parameterless and
 * static Extract write every file entry. Every extraction passes entry names through
 * ResolveEntryPath, which throws for a path that leaves the target directory. Each public method
 * catches every exception, logs it and reports failure as null or false instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Xml.Linq;

namespace SmartOrders.Domain
{
    public class PackageManager
    {
        /// <summary>
        /// These are the archive to read and the two target roots. rootDirectory receives entries
        /// listed only with a relative path, and rootDataDirectory receives those whose PackageInfo
        /// entry has an absolute path.
        /// </summary>
        private readonly string packagePath;
        private readonly string rootDirectory;
        private readonly string rootDataDirectory;
        private const string PackageInfoFileName = "PackageInfo.xml";

        public PackageManager(string packagePath, string rootDirectory, string rootDataDirectory)
        {
            this.packagePath = packagePath;
            this.rootDirectory = rootDirectory;
            this.rootDataDirectory = rootDataDirectory;

        }

        public PackageInfo GetPackageInfo()
        {
            try
            {
                // A missing package throws into the catch below, so the caller only ever sees
                // null.
                if (File.Exists(packagePath) == false)
                    throw new FileNotFoundException(packagePath);

                using (ZipArchive zip = System.IO.Compression.ZipFile.OpenRead(packagePath))
                {
                    foreach (var entry in zip.Entries)
                    {
                        // The match is against the full entry name, ignoring case, so only a
                        // PackageInfo.xml at the archive root counts; one inside a folder is
                        // ignored.
                        if (entry.FullName.Equals(PackageInfoFileName, StringComparison.OrdinalIgnoreCase))
                        {
                            PackageInfo packageInfo = new PackageInfo(rootDirectory);
                            using (var stream = entry.Open())
                            using (var reader = new StreamReader(stream))
                            {

                                // Returns at the first match. A false result from LoadInfo gives
                                // null, the same as a missing entry.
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
            return null;
        }
        public bool Extract(PackageInfo packageInfo)
        {
            try
            {
                if (packageInfo == null)
                    throw new ArgumentNullException(nameof(packageInfo));
                if (packageInfo.Files == null)
                    throw new ArgumentException("packageInfo.Files");
                if (File.Exists(packagePath) == false)
                    throw new FileNotFoundException(packagePath);

                using (ZipArchive zip = System.IO.Compression.ZipFile.OpenRead(packagePath))
                {
                    foreach (var entry in zip.Entries)
                    {
                        // Entries are matched to PackageInfo.Files by file name only, ignoring
                        // their folder part. The target path still keeps the entry's folders, so
                        // "bin/a.dll" is written to rootDirectory/bin/a.dll.
                        var isDirectory = entry.FullName.EndsWith(Path.DirectorySeparatorChar.ToString());

                        // Add-action files with only a relative path go under rootDirectory.
                        // Intermediate folders are created first because ExtractToFile does not
                        // create them, and existing files are overwritten.
                        if (isDirectory == false &&
                             packageInfo.Files.Exists(f => f.Name == Path.GetFileName(entry.FullName) &&
                                                           f.Action == FileAction.Add &&
                                                           f.RelativePath != null &&
                                                           f.AbsolutePath == null))
                        {
                            var fullPath = ResolveEntryPath(rootDirectory, entry.FullName);
                            Directory.CreateDirectory(Path.GetDirectoryName(fullPath));
                            entry.ExtractToFile(fullPath, true);
                        }
                        // Add-action files with an absolute path go under rootDataDirectory, after
                        // leading and trailing backslashes are trimmed from it. Files with any
                        // other action are skipped by both branches.
                        if (isDirectory == false &&
                             packageInfo.Files.Exists(f => f.Name == Path.GetFileName(entry.FullName) &&
                                                           f.Action == FileAction.Add &&
                                                           f.AbsolutePath != null))
                        {
                            var fullPath = ResolveEntryPath(rootDataDirectory.Trim('\\'), entry.FullName);
                            Directory.CreateDirectory(Path.GetDirectoryName(fullPath));
                            entry.ExtractToFile(fullPath, true);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                log.Debug("Error while extracting zip file.");
                log.Error(ex.Message);
                log.Error(ex.StackTrace);
                // A failure partway through leaves the entries already written on disk.
                return false;
            }
            return true;
        }

        public bool ExtractUpdateFile(PackageInfo packageInfo)
        {
            try
            {
                if (packageInfo == null)
                    throw new ArgumentNullException(nameof(packageInfo));
                if (packageInfo.SmartUpdateFile == null)
                    throw new ArgumentException("packageInfo.SmartUpdateFile");
                if (File.Exists(packagePath) == false)
                    throw new FileNotFoundException(packagePath);

                using (ZipArchive zip = System.IO.Compression.ZipFile.OpenRead(packagePath))
                {
                    foreach (var entry in zip.Entries)
                    {
                        var isDirectory = entry.FullName.EndsWith(Path.DirectorySeparatorChar.ToString());

                        // Looks for the entry whose file name equals SmartUpdateFile.Name,
                        // comparing with case, writes it under rootDirectory and stops at the
                        // first match. False means no such entry or an error.
                        if (isDirectory == false &&
                             packageInfo.SmartUpdateFile.Name.Equals(Path.GetFileName(entry.FullName)))
                        {
                            var fullPath = ResolveEntryPath(rootDirectory, entry.FullName);
                            // No folders are created here, so the entry's target folder must
                            // already exist under rootDirectory for the write to succeed.
                            entry.ExtractToFile(fullPath, true);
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
            return false;
        }

        public bool Extract()
        {
            try
            {
                if (File.Exists(packagePath) == false)
                    throw new FileNotFoundException(packagePath);

                using (ZipArchive zip = System.IO.Compression.ZipFile.OpenRead(packagePath))
                {
                    foreach (var entry in zip.Entries)
                    {
                        // Entries ending in either separator are folder entries and produce
                        // nothing. Every file entry is written under rootDirectory, overwriting
                        // any existing file.
                        if (!entry.FullName.EndsWith(Path.DirectorySeparatorChar.ToString()) &&
                            !entry.FullName.EndsWith(Path.AltDirectorySeparatorChar.ToString(), StringComparison.Ordinal))
                        {
                            var fileName = ResolveEntryPath(rootDirectory, entry.FullName);
                            entry.ExtractToFile(fileName, true);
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
        /// Builds each entry name by removing the file name, then substringToReplace, from the
        /// path. For example, "C:\root\experts\a.dll" with "C:\root\" gives "experts\" and the
        /// entry "experts\a.dll". Paths that do not exist are skipped without error.
        /// </summary>
        public static bool CreateZip(List<string> files, string packagePath, string substringToReplace)
        {
            try
            {
                if (files == null)
                    throw new ArgumentNullException(nameof(files));

                // Create mode needs a new file, so an existing packagePath makes this throw and
                // the method return false.
                using (ZipArchive zip = System.IO.Compression.ZipFile.Open(packagePath, ZipArchiveMode.Create))
                {
                    foreach (var file in files)
                    {
                        if (File.Exists(file))
                        {
                            var fileName = Path.GetFileName(file);
                            var directory = file.Replace(fileName, string.Empty).Replace(substringToReplace, string.Empty);
                            var relativePath = Path.Combine(directory, fileName);

                            zip.CreateEntryFromFile(file, relativePath);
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
        /// Works like the parameterless Extract but takes both paths as arguments, so it needs no
        /// instance.
        /// </summary>
        public static bool Extract(string packagePath, string rootDirectory)
        {
            try
            {
                if (File.Exists(packagePath) == false)
                    throw new FileNotFoundException(packagePath);

                using (ZipArchive zip = System.IO.Compression.ZipFile.OpenRead(packagePath))
                {
                    foreach (var entry in zip.Entries)
                    {
                        if (!entry.FullName.EndsWith(Path.DirectorySeparatorChar.ToString()) &&
                            !entry.FullName.EndsWith(Path.AltDirectorySeparatorChar.ToString(), StringComparison.Ordinal))
                        {
                            var fileName = ResolveEntryPath(rootDirectory, entry.FullName);
                            entry.ExtractToFile(fileName, true);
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
        /// A null or empty base means the current directory. Both paths are made absolute so ".."
        /// segments are resolved before the comparison. For example, base "C:\app" with entry
        /// "../x.dll" resolves to "C:\x.dll", which lacks the "C:\app\" prefix and throws. The
        /// trailing separator on the prefix stops "C:\app2\x.dll" from passing as inside "C:\app".
        /// </summary>
        private static string ResolveEntryPath(string baseDirectory, string entryName)
        {
            var basePath = Path.GetFullPath(string.IsNullOrEmpty(baseDirectory) ? "." : baseDirectory);
            var fullPath = Path.GetFullPath(Path.Combine(basePath, entryName));
            var prefix = basePath.EndsWith(Path.DirectorySeparatorChar.ToString()) ? basePath : basePath + Path.DirectorySeparatorChar;
            if (!fullPath.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                throw new IOException("Zip entry is outside of the target directory: " + entryName);
            return fullPath;
        }

        private static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();
    }
}
