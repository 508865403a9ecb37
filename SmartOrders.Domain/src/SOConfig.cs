using NLog;
using Newtonsoft.Json;
using SmartOrders.Config;
using SmartOrders.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using System.IO;

namespace SmartOrders.Domain
{
    public class SOConfig : ConfigBase, ISOConfig
    {
        static readonly Logger log = LogManager.GetCurrentClassLogger();

        #region ConfigConstants

        /// <summary>
        /// Element and attribute names shared by every Load* and Save* helper; renaming one changes
        /// the file format, and files written earlier stop loading that part.
        /// </summary>
        static class ConfigConstants
        {
            public const string Config = "config";
            public const string Version = "version";
            public const string LiveUpdate = "liveUpdate";

            public const string UpdateInfoUri = "updateInfoUri";

            public const string DoMSettings = "domSettings";

            public const string ProxyConnectionSettings = "proxyConnectionSettings";

            public const string InstrumentSettings = "instrumentSettings";

            public const string CommissionSettings = "commissionSettings";

            public const string Host = "host";
            public const string Port = "port";

            public const string ReconnectStartQuantum = "reconnectStartQuantum";
            public const string ReconnectMaxDelay = "reconnectMaxDelay";

            public const string ContextMaxQueueSize = "contextMaxQueueSize";
            public const string MaxSubscribedInstrumentCount = "maxSubscribedInstrumentCount";

            public const string News = "news";
            public const string NewsInfoUri = "newsInfoUri";
            public const string NewsChannels = "newsChannels";

            public const string CustomerGuid = "customerGuid";
        }

        #endregion

        /// <summary>
        /// Fallback config file, read only when the main config file is missing and deleted once it
        /// has loaded without error.
        /// </summary>
        private string breConfigFileUri;
        /// <summary>
        /// Separate XML file holding only instrument settings; it is written on every save and read
        /// only when the download fails.
        /// </summary>
        private string instrumentsConfigFileUri;
        /// <summary>
        /// Written as the root version attribute on save; LoadConfig and LoadNewsSettings compare a
        /// file's version against fixed thresholds to decide which parts it can contain.
        /// </summary>
        private const int version = 9;

        /// <summary>
        /// Paths are built from the process working directory, so the files resolve differently if
        /// the process starts elsewhere. Any exception is logged and swallowed, which can leave the
        /// object only partly initialised. No file is read here, so Reload must be called to pick
        /// up stored values.
        /// </summary>
        public SOConfig()
        {
            try
            {
                var currentDirectory = Environment.CurrentDirectory;
                log.Debug($"Current directory: {currentDirectory}");
                this.configFileUri = Path.Combine(currentDirectory, "experts\\files\\smartorders.config");
                this.instrumentsConfigFileUri = Path.Combine(currentDirectory, "experts\\files\\instruments.config");
                this.breConfigFileUri = Path.Combine(currentDirectory, "experts\\files\\bresmartorders.config");

                this.InitDefaultValues();
            }
            catch (Exception ex)
            {
                log.Error("Could not initialize SO config");
                log.Error(ex.Message);
            }
        }

        #region ISOConfig members

        /// <summary>
        /// Always returns the constant, not the version of the file last loaded.
        /// </summary>
        public int Version
        {
            get
            {
                return SOConfig.version;
            }
        }

        /// <summary>
        /// Neither InitDefaultValues nor a failed parse resets this, so a file without a valid GUID
        /// leaves the previous value in place.
        /// </summary>
        public Guid? CustomerGuid { get; set; }

        public DoMSettings DoMSettings { get; private set; }

        /// <summary>
        /// Keyed by instrument name, so a later entry with the same name replaces an earlier one
        /// when read from the file.
        /// </summary>
        public Dictionary<string, InstrumentSettings> InstrumentsSettings { get; private set; }

        public LiveUpdateSettings LiveUpdateSettings { get; private set; }

        public NewsSettings NewsSettings { get; set; }

        #endregion

        #region loading\saving config

        /// <summary>
        /// Main config path first, fallback path second; with neither present it returns before
        /// resetting defaults, so current values stay as they are.
        /// </summary>
        private void LoadConfig()
        {
            // A local copy, because the path may switch to the fallback file while the field keeps
            // the main path for later saves.
            string configFileUri = this.configFileUri;

            if (!File.Exists(this.configFileUri))
            {
                log.Error("Could not find SO config file {0}", this.configFileUri);
                
                if (!File.Exists(this.breConfigFileUri))
                {
                    log.Error("Could not find SO config file {0}", this.breConfigFileUri);
                    return;
                }

                configFileUri = this.breConfigFileUri;
            }

            // Any malformed parts of the file are going to be discarded.
            // Load default values first, then load the ones existing in the file:
            // It is ok, because we are saving fresh config file afterwards.
            this.InitDefaultValues();

            // Any exception below, including a missing root element or a missing numeric
            // attribute, lands in the catch and deletes the file being read. Sections loaded
            // before the failure keep their file values, and the rest keep the defaults.
            try
            {
                XDocument xConfig = XDocument.Load(configFileUri);
                XElement xRootElement = xConfig.Element(ConfigConstants.Config);
                // The explicit int conversion throws when the version attribute is absent, so a
                // file with no version is treated as corrupt.
                int configVersion = (int)xRootElement.Attribute(ConfigConstants.Version);

                #region load SO config

                // Files at version 1 or 0 predate the customer GUID, so the element is not looked
                // for.
                if (configVersion > 1)
                {
                    XElement xCustomerGuid = xRootElement.Element(ConfigConstants.CustomerGuid);
                    if (xCustomerGuid != null)
                    {
                        Guid customerGuid;
                        // An unparsable value is silently ignored and the property keeps its
                        // current value.
                        if (Guid.TryParse(xCustomerGuid.Value, out customerGuid))
                        {
                            this.CustomerGuid = customerGuid;
                        }
                    }
                    else
                    {
                        log.Debug("SO config file did not contain customerGuid record");
                    }
                }

                XElement xLiveUpdateSettings = xRootElement.Element(ConfigConstants.LiveUpdate);
                if (xLiveUpdateSettings != null)
                {
                    this.LoadLiveUpdateSettings(xLiveUpdateSettings);
                }
                else
                {
                    log.Debug("SO config file did not contain liveUpdateSettings record");
                }

                // Version 0 files have no news section; at version 1 the section is read, but
                // LoadNewsSettings still keeps default values for fields newer than the file.
                if (configVersion > 0)
                {
                    XElement xNewsSettings = xRootElement.Element(ConfigConstants.News);
                    if (xNewsSettings != null)
                    {
                        this.LoadNewsSettings(xNewsSettings, configVersion);
                    }
                    else
                    {
                        log.Debug("SO config file did not contain newsSettings record");
                    }
                };

                XElement xDoMSettings = xRootElement.Element(ConfigConstants.DoMSettings);
                if (xDoMSettings != null)
                {
                    this.LoadDoMSettings(xDoMSettings);
                }
                else
                {
                    log.Debug("SO config file did not contain proxySettings record");
                }

                // The fallback file is removed only after a complete load; the following save
                // writes the loaded values out through SaveXmlUsingWriter.
                if (configFileUri.Equals(this.breConfigFileUri)) DeleteConfigFile(configFileUri);
                #endregion load SO config
            }
            catch (Exception e)
            {
                // Only the message is logged here, so the stack trace is lost.
                log.Error("Error while loading SO config");
                log.Error(e.Message);

                // Delete the old config file - a fresh one is saved afterwards.
                DeleteConfigFile(configFileUri);
            }
        }

        /// <summary>
        /// Rebuilds the whole document from the properties rather than editing the loaded one, so
        /// elements that are not modelled here are dropped. It requires LiveUpdateSettings,
        /// NewsSettings, DoMSettings and InstrumentsSettings to be non-null.
        /// </summary>
        private void SaveConfig()
        {
            XDocument xConfig = new XDocument();

            XElement xRootElement = new XElement(ConfigConstants.Config);

            XElement xLiveUpdateSettings = new XElement(ConfigConstants.LiveUpdate);
            XElement xNewsSettings = new XElement(ConfigConstants.News);
            XElement xDoMSettings = new XElement(ConfigConstants.DoMSettings);
            // Written as an empty element; no commission data is stored in the main file.
            XElement xCommissionSettings = new XElement(ConfigConstants.CommissionSettings);

            // A null GUID produces an empty element, which Guid.TryParse rejects on the next load.
            xRootElement.Add(new XElement(ConfigConstants.CustomerGuid, this.CustomerGuid));

            this.SaveLiveUpdateSettings(xLiveUpdateSettings);
            this.SaveNewsSettings(xNewsSettings);
            this.SaveDoMSettings(xDoMSettings);
            // Writes the separate instruments file as a side effect of every main save.
            this.SaveInstrumentSettings();

            
            // Stamps the current constant, so a file loaded at an older version is upgraded to
            // this version's layout when saved.
            xRootElement.Add(new XAttribute(ConfigConstants.Version, this.Version));

            xRootElement.Add(xLiveUpdateSettings);
            xRootElement.Add(xNewsSettings);
            xRootElement.Add(xDoMSettings);
            xRootElement.Add(xCommissionSettings);

            xConfig.Add(xRootElement);

            // The null path is passed to the base class writer; the instruments save passes an
            // explicit path instead.
            this.SaveXmlUsingWriter(xConfig, null);
        }

        /// <summary>
        /// The order matters: loading first and then saving replaces the file on disk with the
        /// cleaned, defaulted state, so discarded or old-format content does not survive.
        /// </summary>
        public void Reload()
        {
            this.LoadConfig();
            this.SaveConfig();
        }

        public void Save()
        {
            this.SaveConfig();
        }

        // LoadSettings
        private void LoadLiveUpdateSettings(XElement xLiveUpdateSettings)
        {
            if (xLiveUpdateSettings == null) throw new ArgumentNullException("xLiveUpdateSettings");

            string updateInfoUri = (string)xLiveUpdateSettings.Attribute(ConfigConstants.UpdateInfoUri);

            LiveUpdateSettings = new LiveUpdateSettings(updateInfoUri);
        }

        /// <summary>
        /// The file version selects which fields exist. Anything newer than the file is taken from
        /// the current NewsSettings, which InitDefaultValues has just set.
        /// </summary>
        private void LoadNewsSettings(XElement xNewsSettings, int configVersion)
        {
            if (xNewsSettings == null) throw new ArgumentNullException("xNewsSettings");

            // For example, a version 3 file keeps the default info URI here but reads its channels
            // on the next line.
            string newsInfoUri = configVersion < 5 ? NewsSettings.NewsInfoUri : (string)xNewsSettings.Attribute(ConfigConstants.NewsInfoUri);
            // The channel flags are stored as an integer and cast straight back, so unknown bits
            // pass through unchecked. A missing attribute on a version 2+ file throws.
            NewsChannelType newsChannels = configVersion < 2 ? NewsSettings.Channels : (NewsChannelType)(int)xNewsSettings.Attribute(ConfigConstants.NewsChannels);

            NewsSettings = new NewsSettings(newsInfoUri, newsChannels);
        }

        /// <summary>
        /// All four numeric attributes are required; a missing one throws and, through LoadConfig's
        /// catch, deletes the whole file.
        /// </summary>
        private void LoadDoMSettings(XElement xDoMSettings)
        {
            if (xDoMSettings == null) throw new ArgumentNullException("xDoMSettings");

            // The attribute order here differs from the constructor argument order used at the
            // end, so the values are bound by name, not by position.
            int maxSubscribedInstrumentCount = (int)xDoMSettings.Attribute(ConfigConstants.MaxSubscribedInstrumentCount);
            int contextMaxQueueSize = (int)xDoMSettings.Attribute(ConfigConstants.ContextMaxQueueSize);
            int reconnectStartQuantum = (int)xDoMSettings.Attribute(ConfigConstants.ReconnectStartQuantum);
            int reconnectMaxDelay = (int)xDoMSettings.Attribute(ConfigConstants.ReconnectMaxDelay); 

            IEnumerable<XElement> xProxyConnectionSettingsList = xDoMSettings.Elements(ConfigConstants.ProxyConnectionSettings);
            List<ProxyConnectionSettings> proxyConnectionSettingsList = new List<ProxyConnectionSettings>();

            foreach (XElement xProxyConnectionSettings in xProxyConnectionSettingsList)
            {
                string host = (string)xProxyConnectionSettings.Attribute(ConfigConstants.Host);
                int port = (int)xProxyConnectionSettings.Attribute(ConfigConstants.Port);
                // A stored port of 5443 is rewritten to 5442 on load, so the next save persists
                // 5442 instead.
                if (port == 5443)
                {
                    port = 5442;
                }
                proxyConnectionSettingsList.Add(new ProxyConnectionSettings(host, port));
            }

            // An empty proxy list is accepted as-is; nothing restores the default proxies when the
            // file lists none.
            this.DoMSettings = new DoMSettings(maxSubscribedInstrumentCount, reconnectStartQuantum, reconnectMaxDelay, contextMaxQueueSize, proxyConnectionSettingsList);
            log.Debug("Loaded DoM settings");
        }

        /// <summary>
        /// The dictionary is replaced before parsing, so an exception part-way through leaves only
        /// the instruments read so far.
        /// </summary>
        private void LoadInstrumentSettings(XElement xInstrumentSettings)
        {
            if (xInstrumentSettings == null) throw new ArgumentNullException("xInstrumentSettings");

            IEnumerable<XElement> xInstruments = xInstrumentSettings.Elements("instrument");
            // Every listed attribute is required: numeric casts throw on absence, and Enum.Parse
            // throws on a null or unknown name.
            this.InstrumentsSettings = new Dictionary<string, InstrumentSettings>();
            
            foreach (var xInstrument in xInstruments)
            {
                var name = (string)xInstrument.Attribute("name");
                var baseCurrency = (string)xInstrument.Attribute("baseCurrency");
                var pipPosition = (int)xInstrument.Attribute("pipPosition");
                var multiplier = (int)xInstrument.Attribute("multiplier");
                var deposit = (decimal)xInstrument.Attribute("deposit");
                var commissionRate = (decimal)xInstrument.Attribute("commissionRate");
                var minimumQuantity = (int)xInstrument.Attribute("minimumQuantity");
                var mincommission = (decimal)xInstrument.Attribute("minCommission");
                var mincommissionMaxVolume = (decimal)xInstrument.Attribute("minCommissionMaxVolume");
                
                DisplayDoMVolume displayDoMVolume = (DisplayDoMVolume)Enum.Parse(typeof(DisplayDoMVolume), (string)xInstrument.Attribute("displayDoMVolume"));
                InstrumentGroup instrumentGroup = (InstrumentGroup)Enum.Parse(typeof(InstrumentGroup), (string)xInstrument.Attribute("instrumentGroup"));
                // Duplicate names resolve to the last occurrence in the file.
                if (!InstrumentsSettings.ContainsKey(name))
                {
                    InstrumentsSettings.Add(name, new InstrumentSettings(name, instrumentGroup, baseCurrency, pipPosition, commissionRate, minimumQuantity, mincommission, mincommissionMaxVolume, displayDoMVolume, multiplier, deposit));
                }
                else
                {
                    InstrumentsSettings[name] = new InstrumentSettings(name, instrumentGroup, baseCurrency, pipPosition, commissionRate, minimumQuantity, mincommission, mincommissionMaxVolume, displayDoMVolume, multiplier, deposit);
                }
                
            }
        }

        // SaveSettings
        private void SaveLiveUpdateSettings(XElement xLiveUpdateSettings)
        {
            if (xLiveUpdateSettings == null) throw new ArgumentNullException("xLiveUpdateSettings");

            xLiveUpdateSettings.Add(new XAttribute(ConfigConstants.UpdateInfoUri, this.LiveUpdateSettings.UpdateInfoUri));
        }

        private void SaveNewsSettings(XElement xNewsSettings)
        {
            if (xNewsSettings == null) throw new ArgumentNullException("xNewsSettings");

            xNewsSettings.Add(new XAttribute(ConfigConstants.NewsInfoUri, this.NewsSettings.NewsInfoUri));
            xNewsSettings.Add(new XAttribute(ConfigConstants.NewsChannels, (int)this.NewsSettings.Channels));
        }

        /// <summary>
        /// Writes every instrument with all attributes that LoadInstrumentSettings requires, so a
        /// file it produced can be read back in full. InstrumentsSettings must be non-null when
        /// this runs.
        /// </summary>
        private void SaveInstrumentSettings()
        {
            XDocument xInstrumentsConfig = new XDocument();
            XElement xRootElement = new XElement(ConfigConstants.Config);
            XElement xInstrumentSettings = new XElement(ConfigConstants.InstrumentSettings);

            // Logs only the instrument count.
            log.Debug(this.InstrumentsSettings.Count);
            foreach (var i in this.InstrumentsSettings.Values)
            {
                XElement xInstrument = new XElement("instrument");
                xInstrument.Add(new XAttribute("name", i.Name));
                xInstrument.Add(new XAttribute("instrumentGroup", i.InstrumentGroup.ToString()));
                xInstrument.Add(new XAttribute("baseCurrency", i.BaseCurrency));
                xInstrument.Add(new XAttribute("pipPosition", i.PipPosition));
                xInstrument.Add(new XAttribute("displayDoMVolume", i.DisplayDoMVolume.ToString()));
                xInstrument.Add(new XAttribute("multiplier", i.Multiplier));
                xInstrument.Add(new XAttribute("deposit", i.Deposit));
                xInstrument.Add(new XAttribute("commissionRate", i.CommissionRate));
                xInstrument.Add(new XAttribute("minimumQuantity", i.MinimumQuantity));
                xInstrument.Add(new XAttribute("minCommission", i.MinCommission));
                xInstrument.Add(new XAttribute("minCommissionMaxVolume", i.MinCommissionMaxVolume));
                xInstrumentSettings.Add(xInstrument);
            }
            xRootElement.Add(xInstrumentSettings);
            xInstrumentsConfig.Add(xRootElement);

            // Instruments go to their own file, separate from the main config document built by
            // SaveConfig.
            this.SaveXmlUsingWriter(xInstrumentsConfig, this.instrumentsConfigFileUri);
        }

        /// <summary>
        /// Writes the four numbers as attributes and one child element per proxy connection, in
        /// list order, matching what LoadDoMSettings reads.
        /// </summary>
        private void SaveDoMSettings(XElement xDoMSettings)
        {
            if (xDoMSettings == null) throw new ArgumentNullException("xDoMSettings");

            xDoMSettings.Add(new XAttribute(ConfigConstants.ReconnectStartQuantum, this.DoMSettings.ReconnectStartQuantum));
            xDoMSettings.Add(new XAttribute(ConfigConstants.ReconnectMaxDelay, this.DoMSettings.ReconnectMaxDelay));
            xDoMSettings.Add(new XAttribute(ConfigConstants.MaxSubscribedInstrumentCount, this.DoMSettings.MaxSubscribedInstrumentCount));
            xDoMSettings.Add(new XAttribute(ConfigConstants.ContextMaxQueueSize, this.DoMSettings.ContextMaxQueueSize));

            foreach (ProxyConnectionSettings cs in this.DoMSettings.ProxyConnectionsSettings)
            {
                XElement xProxyConnectionSettings = new XElement(ConfigConstants.ProxyConnectionSettings);
                xProxyConnectionSettings.Add(new XAttribute(ConfigConstants.Host, cs.Host));
                xProxyConnectionSettings.Add(new XAttribute(ConfigConstants.Port, cs.Port));
                xDoMSettings.Add(xProxyConnectionSettings);
            }
        }

        #endregion loading\saving config

        #region configuration

        /// <summary>
        /// Errors are logged and swallowed, so a locked file does not stop the save that follows.
        /// </summary>
        private void DeleteConfigFile(string fileUri)
        {
            try
            {
                if (File.Exists(fileUri))
                {
                    File.Delete(fileUri);
                }
                // Logged even when there was no file to delete.
                log.Debug("Removed corrupt SO config file");
            }
            catch
            {
                log.Error("Could not remove corrupt SO config file");
            }
        }

        /// <summary>
        /// Resets DoM, news and live-update settings unconditionally. Instruments come from the
        /// download or, failing that, from the instruments file, and otherwise keep whatever the
        /// failed download left.
        /// </summary>
        private void InitDefaultValues()
        {
            List<ProxyConnectionSettings> proxyConnectionsSettings = new List<ProxyConnectionSettings>();
            // The default proxy list holds two identical host and port entries.
            proxyConnectionsSettings.Add(new ProxyConnectionSettings("dom.trading.example", 5442));
            proxyConnectionsSettings.Add(new ProxyConnectionSettings("dom.trading.example", 5442));
            // The arguments bind as maxSubscribedInstrumentCount 5, reconnectStartQuantum 5,
            // reconnectMaxDelay 640 and contextMaxQueueSize 5, following the order used in
            // LoadDoMSettings.
            this.DoMSettings = new DoMSettings(5, 5, 640, 5, proxyConnectionsSettings);

            
            // Runs on every construction and every Reload, so each reload makes a network request.
            try
            {
                this.InitDefaultInstrumentSettings();
                log.Info("Instruments configuration has been downloaded");
            }
            catch (Exception e)
            {
                log.Error(e);
                log.Error("Could not download instruments configuration");
                // This fallback overrides a dictionary the download may have partly filled before
                // it failed. If this also fails, only a warning is logged.
                try
                {
                    XDocument xConfigInstruments = XDocument.Load(this.instrumentsConfigFileUri);
                    XElement xRootElementInstruments = xConfigInstruments.Element(ConfigConstants.Config);

                    XElement xInstrumentSettings = xRootElementInstruments.Element(ConfigConstants.InstrumentSettings);
                    if (xInstrumentSettings != null)
                    {
                        this.LoadInstrumentSettings(xInstrumentSettings);
                    }
                    else
                    {
                        log.Debug("SO config file did not contain instrumentSettings record");
                    }
                }
                catch (Exception)
                {
                    log.Warn("Could not read instruments configuration");
                }
            }

            // ORs every enum member together so all channels are enabled by default; for example,
            // members 1, 2 and 4 would combine to 7.
            Array newsChannelTypeArray = Enum.GetValues(typeof(NewsChannelType));
            NewsChannelType newsChannelType = 0;

            foreach (object val in newsChannelTypeArray)
            {
                newsChannelType = newsChannelType | (NewsChannelType)val;
            }

            // These defaults are then overwritten by LoadConfig only for the sections present in
            // the file and allowed by its version.
            LiveUpdateSettings = new LiveUpdateSettings("https://www.trading.example/UpdateInfo/UpdateInfo.xml");
            NewsSettings = new NewsSettings("http://trading.example/api/News/", newsChannelType);
        }


        /// <summary>
        /// JSON shape of one downloaded instrument; property names must match the service's field
        /// names for Json.NET to fill them.
        /// </summary>
        private class Instrument
        {
            public int Id { get; set; }
            public int InstrumentGroupId { get; set; }
            public string Name { get; set; }
            public string BaseCcy { get; set; }
            public int PipPosition { get; set; }
            /// <summary>
            /// Decimal here but cast to int when converted, which truncates toward zero, so 2.9
            /// becomes 2; MinimumQuantity is handled the same way.
            /// </summary>
            public decimal Multiplier { get; set; }
            public decimal DepositRate { get; set; }
            public decimal CommissionRate { get; set; }
            public decimal MinimumQuantity { get; set; }
            public decimal MinCommission { get; set; }
            public decimal MinCommissionMaxVolume { get; set; }
        }

        /// <summary>
        /// Replaces InstrumentsSettings only once the download and parse succeed. Every instrument
        /// starts with DisplayDoMVolume.None, and the two loops that follow set it per group.
        /// </summary>
        private void InitDefaultInstrumentSettings()
        {
            // Synchronous call that blocks until the response arrives; a network or HTTP error
            // throws to InitDefaultValues.
            string instruments_json = new WebClient().DownloadString("https://trading.example/conf/so/instruments/all");
            var list_instruments = JsonConvert.DeserializeObject<List<Instrument>>(instruments_json);
 
            InstrumentsSettings = new Dictionary<string, InstrumentSettings>();
            // The group id is cast to the enum without range checking. Add throws on a duplicate
            // name, leaving the dictionary partly filled.
            list_instruments.ForEach(i => InstrumentsSettings.Add(i.Name, new InstrumentSettings(i.Name, (InstrumentGroup)i.InstrumentGroupId, i.BaseCcy, i.PipPosition, i.CommissionRate, (int)i.MinimumQuantity, i.MinCommission, i.MinCommissionMaxVolume, DisplayDoMVolume.None, (int)i.Multiplier, i.DepositRate)));
            // The filter is on the Commodities group.
            foreach (InstrumentSettings s in InstrumentsSettings.Where(k => k.Value.InstrumentGroup.Equals(InstrumentGroup.Commodities)).Select(k => k.Value))
            {
                // Within the metal group, names starting with XAG or XAU get Thousand, and every
                // other metal gets Thousand too.
                if (s.Name.StartsWith("XAG") || s.Name.StartsWith("XAU"))
                {
                    s.DisplayDoMVolume = DisplayDoMVolume.Thousand;
                }
                else
                {
                    s.DisplayDoMVolume = DisplayDoMVolume.Thousand;
                }
            }
            // Equity groups for the US, DE and UK, along with Indices, display DoM volume in lots;
            // all other groups not covered by either loop keep None.
            foreach (InstrumentSettings s in InstrumentsSettings.Where(k =>
                k.Value.InstrumentGroup.Equals(InstrumentGroup.EquitiesUS) || k.Value.InstrumentGroup.Equals(InstrumentGroup.EquitiesDE) || k.Value.InstrumentGroup.Equals(InstrumentGroup.EquitiesUK)
                || k.Value.InstrumentGroup.Equals(InstrumentGroup.Indices)
            ).Select(k => k.Value))
            {
                s.DisplayDoMVolume = DisplayDoMVolume.Lot;
            }
        }
        #endregion configuration
    }
}
