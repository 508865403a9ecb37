/*
 * Holds SmartOrders settings read from experts\files\smartorders.config under the process working
 * directory, and parses only the liveUpdate element of that file. The constructor fixes the file
 * path and sets defaults but does not read the file. The file is read only when Reload is called,
 * and each Reload resets to defaults first, so a missing element or a failed parse falls back to
 * them. Errors in construction or loading are logged, not thrown.
 */
using NLog;
using System;
using System.IO;
using System.Xml.Linq;

namespace SmartOrders.SmartUpdate.Config
{
    internal class SOConfig : ISOConfig
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Full path of the config file, fixed from the working directory at construction time; a
        /// later change of working directory does not move it.
        /// </summary>
        private string configFileUri;

        public SOConfig()
        {
            try
            {
                var currentDirectory = Environment.CurrentDirectory;
                log.Debug("Current directory: "+ currentDirectory);
                configFileUri = Path.Combine(currentDirectory, @"experts\files\smartorders.config");
                this.InitDefaultValues();
            }
            catch (Exception exn)
            {
                log.Error("Could not initialize SO config");
                log.Error(exn.Message);
            }
        }

        private static class ConfigConstants
        {
            public const string Config = "config";
            public const string Version = "version";

            public const string LiveUpdate = "liveUpdate";
            public const string UpdateInfoUri = "updateInfoUri";
        }

        /// <summary>
        /// Constant; Version reports it whatever version attribute the file holds.
        /// </summary>
        private const int version = 9;
        public int Version => version;

        public Guid? CustomerGuid { get; set; }

        public LiveUpdateSettings LiveUpdateSettings { get; private set; }

        private void LoadConfig()
        {
            // A missing file is only logged; the load below then fails inside the try and the
            // defaults set just before remain.
            if (!File.Exists(this.configFileUri))
            {
                log.Error("Could not find SO config file {0}", this.configFileUri);
            }

            // Defaults go in before parsing, so a file without a liveUpdate element, or one that
            // fails to load, leaves the built-in update-info URI in place.
            InitDefaultValues();
            try
            {
                var xConfig = XDocument.Load(this.configFileUri);
                var xRoot = xConfig.Element(ConfigConstants.Config);
                // If the root element is not named config or has no version attribute, this line
                // throws and the catch keeps the defaults.
                var currentVersion = (int)xRoot.Attribute(ConfigConstants.Version);

                var xLiveUpdateSetting = xRoot.Element(ConfigConstants.LiveUpdate);
                if (xLiveUpdateSetting != null)
                {
                    LoadLiveUpdateSettings(xLiveUpdateSetting);
                }
                else
                {
                    log.Debug("SO config file did not contain liveUpdateSettings record");
                }
            }
            catch (Exception exn)
            {
                log.Error("Error while loading SO config");
                log.Error(exn.Message);
            }
        }

        public void Reload()
        {
            this.LoadConfig();
        }

        private void LoadLiveUpdateSettings(XElement xLiveUpdateSettings)
        {
            if (xLiveUpdateSettings == null)
            {
                throw new ArgumentNullException("xLiveUpdateSettings");
            }
            // A missing updateInfoUri attribute casts to null, so the settings are then built with
            // a null URI instead of the default.
            this.LiveUpdateSettings = new LiveUpdateSettings(
                (string)xLiveUpdateSettings.Attribute(ConfigConstants.UpdateInfoUri));
        }


        private void InitDefaultValues()
        {
            this.LiveUpdateSettings = new LiveUpdateSettings("https://updates.example/UpdateInfo/UpdateInfo.xml");
        }
    }
}
