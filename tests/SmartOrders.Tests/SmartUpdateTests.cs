/*
 * Tests the standalone updater. It covers command-line parsing in ArgsManager, LiveUpdater's
 * download decision against a local HTTP server, and PackageManager installing a package, failing,
 * rolling back from backups and rejecting broken packages. It also checks how VersionHelpers finds
 * a terminal data folder from its origin.txt. Each test instance gets its own temporary folder,
 * created in the constructor and deleted in Dispose, and Write creates files there along with any
 * missing parent folders.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using SmartOrders.SmartUpdate;
using SmartOrders.SmartUpdate.Config;
using SmartOrders.SmartUpdate.Helpers;
using SmartOrders.SmartUpdate.Model;
using SmartOrders.SmartUpdate.Services;
using Xunit;

namespace SmartOrders.Tests
{
    using UpdateResult = SmartOrders.SmartUpdate.Model.UpdateResult;

    [Collection("CurrentDirectory")] // one test changes the working directory
    public class SmartUpdateTests : IDisposable
    {
        /// <summary>
        /// A unique folder per test instance, so no two tests see each other's files.
        /// </summary>
        private readonly string temp = Path.Combine(Path.GetTempPath(), "su-" + Guid.NewGuid().ToString("N"));

        public SmartUpdateTests() { Directory.CreateDirectory(temp); }

        public void Dispose() { Directory.Delete(temp, true); }

        private string Write(string relativePath, string content, Encoding encoding = null)
        {
            var path = Path.Combine(temp, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // By default the text is written as UTF-8 without a byte order mark, so a reader sees
            // exactly the given text. The origin.txt files pass Encoding.Unicode instead.
            File.WriteAllText(path, content, encoding ?? new UTF8Encoding(false));
            return path;
        }

        [Fact]
        public void ArgsManagerReadsEachStartMode()
        {
            // An empty argument list gives a count of zero.
            Assert.Equal(0, new ArgsManager(new string[0]).ArgsCount);

            // A switch can be given with one or two dashes and matches its lower-case key
            // regardless of case. A switch without a value reads as "true", and a switch that is
            // absent reads as null.
            var silent = new ArgsManager(new[] { "-S", "--reg" });
            Assert.Equal("true", silent["s"]);
            Assert.Equal("true", silent["reg"]);
            Assert.Null(silent["p"]);

            // Quotes around a value are stripped.
            var auto = new ArgsManager(new[] { "-p", "123", "-d", "\"C:\\Trader\\experts\\files\\package.zip\"" });
            Assert.Equal("123", auto["p"]);
            Assert.Equal("C:\\Trader\\experts\\files\\package.zip", auto["d"]);

            var package = Path.Combine(temp, "package.zip");
            // Two bare arguments are read by position, as p and then d.
            var simple = new ArgsManager(new[] { "123", package });
            Assert.Equal("123", simple["p"]);
            Assert.Equal(package, simple["d"]);

            // A value can also be joined to its switch with =, or with : after a slash.
            var joined = new ArgsManager(new[] { "-p=123", "/d:C:\\Trader\\package.zip", "-s" });
            Assert.Equal("123", joined["p"]);
            Assert.Equal("C:\\Trader\\package.zip", joined["d"]);
            Assert.Equal("true", joined["s"]);
        }

        [Fact]
        public void LiveUpdaterDownloadsThePackageThatTheConfiguredUpdateInfoNames()
        {
            // A free loopback port is chosen by binding to port 0 and then releasing it for the
            // HttpListener.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var root = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            // The installed version is that of SmartOrders.dll beside the running program, else 0.0.
            var dll = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SmartOrders.dll");
            // GetAssemblyName reads the version from the file's metadata; when the file is
            // missing, new Version() gives 0.0.
            var installed = File.Exists(dll) ? System.Reflection.AssemblyName.GetAssemblyName(dll).Version : new Version();
            var listener = new HttpListener();
            listener.Prefixes.Add(root);
            listener.Start();
            var server = Task.Run(() =>
            {
                while (listener.IsListening)
                {
                    var context = listener.GetContext();
                    var body = Encoding.UTF8.GetBytes(context.Request.Url.AbsolutePath == "/UpdateInfo.xml"
                        ? "<config><package version600=\"9.9.9.9\" uri=\"" + root + "pkg/package.zip\"/></config>"
                        : context.Request.Url.AbsolutePath == "/Broken.xml" ? "<config><package version600=\"x\"/></config>"
                        : context.Request.Url.AbsolutePath == "/Installed.xml" ? "<config><package version600=\"" + installed + "\" uri=\"" + root + "pkg/package.zip\"/></config>" : "PK-package");
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
            });
            var currentDirectory = Environment.CurrentDirectory;
            try
            {
                // The config is read from experts/files under the working directory, which is why
                // this class shares the CurrentDirectory collection.
                Environment.CurrentDirectory = temp;
                var configPath = Write(@"experts/files/smartorders.config", "<config version=\"9\"><liveUpdate updateInfoUri=\"" + root + "UpdateInfo.xml\"/></config>");
                var soConfig = new SOConfig();
                var updater = new LiveUpdater(soConfig);
                // ReloadConfig rereads the file written just before; it is called again after each
                // rewrite below.
                updater.ReloadConfig();
                Assert.Equal(root + "UpdateInfo.xml", soConfig.LiveUpdateSettings.UpdateInfoUri);

                string downloaded = null;
                // The package is saved under the last segment of its uri, package.zip, in the
                // folder passed here, and that path is handed to the callback.
                var result = updater.Update(p => { downloaded = p; return UpdateResult.Success; }, temp + Path.DirectorySeparatorChar);
                Assert.Equal(UpdateResult.Success, result);
                Assert.Equal(Path.Combine(temp, "package.zip"), downloaded);
                Assert.Equal("PK-package", File.ReadAllText(downloaded));

                File.WriteAllText(configPath, "<config version=\"9\"><liveUpdate updateInfoUri=\"" + root + "Broken.xml\"/></config>");
                updater.ReloadConfig();
                // A version that cannot be parsed ends in None without calling the callback's
                // result into play.
                Assert.Equal(UpdateResult.None, updater.Update(p => UpdateResult.Success, temp));

                // The installed version is the newest one: nothing is downloaded or installed again.
                File.WriteAllText(configPath, "<config version=\"9\"><liveUpdate updateInfoUri=\"" + root + "Installed.xml\"/></config>");
                updater.ReloadConfig();
                Assert.Equal(UpdateResult.None, updater.Update(p => UpdateResult.Success, temp + Path.DirectorySeparatorChar));
            }
            finally
            {
                Environment.CurrentDirectory = currentDirectory;
                listener.Stop();
            }
        }

        [Fact]
        public void PackageManagerInstallsAndRollsBackFromTheBackups()
        {
            // The root keeps a trailing separator, and an empty relativePath in the package info
            // resolves to exactly this string.
            var rootDirectory = Path.Combine(temp, "Trader") + Path.DirectorySeparatorChar;
            var dataDirectory = Path.Combine(temp, "Data");
            var dll = Write(@"Trader/SmartOrders.dll", "old dll");
            var ex4 = Write(@"Data/MQL4/Experts/SmartOrders.ex4", "old ex4");
            var package = Path.Combine(temp, "package.zip");
            var source = Path.Combine(temp, "src") + Path.DirectorySeparatorChar;
            // CreateZip packs the listed files under paths relative to source and returns true
            // when the zip is written.
            Assert.True(PackageManager.CreateZip(new[]
            {
                Write(@"src/PackageInfo.xml", "<package><smartUpdate name=\"SmartUpdate.exe\" relativePath=\"\" action=\"None\"/><files>" +
                    "<file name=\"SmartOrders.dll\" relativePath=\"\" action=\"Add\"/><file name=\"hello.txt\" relativePath=\"\" action=\"Add\"/>" +
                    "<file name=\"SmartOrders.ex4\" absolutePath=\"$APP_DATA_ROOT$\\MQL4\\Experts\" action=\"Add\"/>" +
                    "<file name=\"SmartOrders.mqh\" absolutePath=\"$APP_DATA_ROOT$\\MQL4\\Include\" action=\"Add\"/></files></package>"),
                Write(@"src/SmartOrders.dll", "new dll"), Write(@"src/bin/hello.txt", "hello"), Write(@"src/MQL4/Experts/SmartOrders.ex4", "new ex4"),
                Write(@"src/MQL4/Include/SmartOrders.mqh", "new mqh"),
            }.ToList(), package, source));

            var packageManager = new PackageManager(package, rootDirectory, dataDirectory);
            var info = packageManager.GetPackageInfo();
            // Files are listed in the order of the package info.
            Assert.Equal(new[] { "SmartOrders.dll", "hello.txt", "SmartOrders.ex4", "SmartOrders.mqh" }, info.Files.Select(f => f.Name));
            Assert.Equal(rootDirectory, info.Files[0].RelativePath);

            var backup = Path.Combine(temp, "package_backup.zip");
            var dataBackup = Path.Combine(dataDirectory, "package_backup.zip");
            // Backups of the current root files and of the data folder's ex4 are zipped before
            // installing, so they can be restored if the install fails.
            Assert.True(PackageManager.CreateZip(info.Files.Where(f => f.RelativePath != null).Select(f => Path.Combine(rootDirectory, f.RelativePath, f.Name)).ToList(), backup, rootDirectory));
            Assert.True(PackageManager.CreateZip(new[] { ex4 }.ToList(), dataBackup, dataDirectory));

            // Holding the ex4 open with no sharing makes its replacement fail, so Extract returns
            // false. The dll has already been replaced by then.
            using (new FileStream(ex4, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                Assert.False(packageManager.Extract(info));
            Assert.Equal("new dll", File.ReadAllText(dll));
            // Extracting the two backups over their folders puts back the old dll and ex4.
            Assert.True(PackageManager.Extract(backup, rootDirectory));
            Assert.True(PackageManager.Extract(dataBackup, dataDirectory));
            Assert.Equal("old dll", File.ReadAllText(dll));
            Assert.Equal("old ex4", File.ReadAllText(ex4));

            // With the lock released, the same install succeeds.
            Assert.True(packageManager.Extract(info));
            Assert.Equal("new dll", File.ReadAllText(dll));
            Assert.Equal("hello", File.ReadAllText(Path.Combine(rootDirectory, "hello.txt")));
            Assert.Equal("new ex4", File.ReadAllText(ex4));
            // A data file whose folder is not there yet gets the folder; the plug-in's copy does the same.
            Assert.Equal("new mqh", File.ReadAllText(Path.Combine(dataDirectory, "MQL4", "Include", "SmartOrders.mqh")));
            // The plug-in's own PackageManager in SmartOrders.Domain is run on the same package
            // after the Include folder is removed.
            Directory.Delete(Path.Combine(dataDirectory, "MQL4", "Include"), true);
            var pluginPackageManager = new SmartOrders.Domain.PackageManager(package, rootDirectory, dataDirectory);
            Assert.True(pluginPackageManager.Extract(pluginPackageManager.GetPackageInfo()));
            Assert.Equal("new mqh", File.ReadAllText(Path.Combine(dataDirectory, "MQL4", "Include", "SmartOrders.mqh")));

            // Zipping again into the existing backup path returns false.
            Assert.False(PackageManager.CreateZip(new[] { dll }.ToList(), backup, rootDirectory));
            // A package file that does not exist gives null package info.
            Assert.Null(new PackageManager(Path.Combine(temp, "missing.zip"), rootDirectory, dataDirectory).GetPackageInfo());
            // A package info that cannot be read whole is no package info.
            var broken = Path.Combine(temp, "broken.zip");
            // The broken package holds only PackageInfo.xml, whose second file uses the action
            // Replace.
            Assert.True(PackageManager.CreateZip(new[] { Write(@"src2/PackageInfo.xml", "<package><smartUpdate name=\"SmartUpdate.exe\" relativePath=\"\" action=\"None\"/><files>" +
                "<file name=\"SmartOrders.dll\" relativePath=\"\" action=\"Add\"/><file name=\"hello.txt\" relativePath=\"\" action=\"Replace\"/></files></package>") }.ToList(), broken, Path.Combine(temp, "src2")));
            Assert.Null(new PackageManager(broken, rootDirectory, dataDirectory).GetPackageInfo());
            Assert.Null(new SmartOrders.Domain.PackageManager(broken, rootDirectory, dataDirectory).GetPackageInfo());
        }

        [Fact]
        public void DataDirectoryIsTheTerminalFolderWhoseOriginMatches()
        {
            // On Unix-like systems .NET resolves ApplicationData from XDG_CONFIG_HOME, so pointing
            // it at the temp folder keeps the terminal folder search inside that folder.
            var configHome = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            try
            {
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", temp);
                var terminal = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "MetaQuotes", "Terminal");
                // Before any terminal folder exists, no data directory is found.
                Assert.Null(VersionHelpers.GetDataDirectory(@"C:\Trader"));

                // The origin files are written as UTF-16, using Encoding.Unicode.
                Write(Path.Combine(terminal, "Common", "origin.txt"), @"C:\Trader", Encoding.Unicode);
                Write(Path.Combine(terminal, "A1", "origin.txt"), @"C:\Other", Encoding.Unicode);
                Write(Path.Combine(terminal, "B2", "origin.txt"), @"C:\Trader\", Encoding.Unicode);
                // B2 is the only folder whose origin text equals the queried path exactly,
                // trailing backslash included, and it is the one returned.
                Assert.Equal(Path.Combine(terminal, "B2"), VersionHelpers.GetDataDirectory(@"C:\Trader\"));
                // A path that no origin.txt names gives null.
                Assert.Null(VersionHelpers.GetDataDirectory(@"C:\Else"));
            }
            finally
            {
                // The old value is restored even when an assertion fails.
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", configHome);
            }
        }
    }
}
