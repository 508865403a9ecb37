/*
 * Chooses an update mode from the command-line arguments, runs the update form once, then deletes
 * the package and backup files and reports the outcome. Mode and paths are written to the
 * ISmartUpdateConfig instance from the container, and the outcome is read back from that same
 * instance after Application.Run returns. With no arguments it runs in Force mode, with the s key
 * in Silent mode, and with both p and d keys in Auto mode after killing the given process. Any
 * other arguments end the program without cleanup.
 */
using Microsoft.Extensions.DependencyInjection;
using SmartOrders.SmartUpdate.Config;
using SmartOrders.SmartUpdate.Forms;
using System;
using System.IO;
using System.Windows.Forms;

namespace SmartOrders.SmartUpdate
{
    internal static class Program
    {
        /// <summary>
        /// Keys as ArgsManager stores them: "-s" or "/s" becomes key s with value "true", and
        /// "-d=C:\pkg.zip" becomes key d with value C:\pkg.zip; StringDictionary keys ignore case.
        /// </summary>
        private const string SilentParam = "s";
        private const string ProcessToKillParam = "p";
        private const string UpdatePackageDirectory = "d";
        private const string ReadDirectoryFromRegister = "reg";

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // Makes relative paths resolve against the executable's folder rather than the folder
            // it was launched from.
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            var container = Bootstrapper.CreateContainer();
            var config = container.GetService<ISmartUpdateConfig>();
            config.Args = args;
            config.SmartUpdateDirectory = AppDomain.CurrentDomain.BaseDirectory;

            ArgsManager argsManager = new ArgsManager(args);

            // ArgsManager returns no keys for some non-empty input, such as a single bare word
            // without a dash, so both counts are checked; that bare word then falls through to the
            // final else and exits.
            if (argsManager.ArgsCount == 0 && args.Length == 0)
            {
                if (Utils.IsFenroVexTraderRunning(config.SmartUpdateDirectory) || Utils.IsLiveUpdateRunning())
                    return;

                config.UpdateMode = UpdateMode.Force;
                Application.Run((Form)container.GetService<IForm>());
            }
            else if (argsManager[SilentParam] != null)
            {
                config.UpdateMode = UpdateMode.Silent;

                if (argsManager[ReadDirectoryFromRegister] != null)
                    config.SmartUpdateDirectory = Utils.GetRootDirectoryFromRegistry();

                // Records whether a running terminal from this directory was stopped, so it can be
                // started again at the end.
                config.KilledFenroVexTrader = Utils.TryKillFenroVexTrader(config.SmartUpdateDirectory);

                Application.Run((Form)container.GetService<IForm>());
            }
            else if (argsManager[ProcessToKillParam] != null && argsManager[UpdatePackageDirectory] != null)
            {
                // Two positional arguments, a number and a file path whose folder exists, are
                // mapped by ArgsManager to these same p and d keys. Any exception here, including
                // one thrown while the form runs, shows the invalid-parameters message and skips
                // cleanup.
                try
                {
                    config.UpdateMode = UpdateMode.Auto;
                    config.UpdatePackagePath = argsManager[UpdatePackageDirectory];

                    if (argsManager[ReadDirectoryFromRegister] != null)
                        config.SmartUpdateDirectory = Utils.GetRootDirectoryFromRegistry();

                    Utils.KillProcess(Convert.ToInt32(argsManager[ProcessToKillParam]));
                    Application.Run((Form)container.GetService<IForm>());
                }
                catch
                {
                    MessageBox.Show("Nieprawidłowe parametry", "Smart Update", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
            }
            else
            {
                return;
            }

            if (File.Exists(config.UpdatePackagePath))
                File.Delete(config.UpdatePackagePath);

            if (File.Exists(config.BackupPackagePath))
                File.Delete(config.BackupPackagePath);

            if (File.Exists(config.BackupPackageDataPath))
                File.Delete(config.BackupPackageDataPath);

            if (config.UpdateResult == Model.UpdateResult.Success)
                DeleteSOConfig(config.SmartUpdateDirectory);

            if (config.UpdateMode != UpdateMode.Silent)
            {
                switch (config.UpdateResult)
                {
                    case Model.UpdateResult.Success:
                        MessageBox.Show("Aktualizacja zakończona pomyślnie.", "Smart Update", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        break;
                    case Model.UpdateResult.Failed:
                        MessageBox.Show("Aktualizacja zakończona niepowodzeniem.", "Smart Update", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        break;
                    case Model.UpdateResult.FilesInUse:
                        MessageBox.Show("Aktualizacja została przerwana. Wymagane pliki używane są przez inną aplikację.", "Smart Update", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        break;
                }
            }

            // Auto mode always starts the terminal again; other modes do so only when
            // TryKillFenroVexTrader reported stopping it.
            if (config.UpdateMode == UpdateMode.Auto || config.KilledFenroVexTrader)
                Utils.RunFenroVexTrader(config.SmartUpdateDirectory);
        }

        private static void DeleteSOConfig(string rootPath)
        {
            string path = Path.Combine(rootPath, @"experts\files\smartorders.config");

            if (File.Exists(path))
                File.Delete(path);
        }
    }
}
