/*
 * Stores per-instrument window positions, order settings and charting settings as XML in
 * experts\files\window.config under the current directory. The constructor only sets that path and
 * the defaults, and Reload is what reads the file. Each property setter rewrites the whole file
 * through SaveConfig, which builds a fresh document stamped with the current version. Loading
 * first resets to defaults, then replaces each section that is present, picking attributes by the
 * stored version. Any exception while parsing deletes the file.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Xml.Linq;
using NLog;
using SmartOrders.Config;
using SmartOrders.Data;
using SmartOrders.UI;

namespace SmartOrders.Domain {
    public class WindowConfig : ConfigBase, IWindowConfig {
        /// <summary>
        /// One instrument can own several points, so each key holds a list, filled in file order.
        /// </summary>
        private Dictionary<string, List<Point>> windowPositions;
        private OrderSettings mtwOrderSettings;
        private ChartingSettings chartingSettings;
        //Configuration Version
        private const int version = 3;
        #region Declarations

        /// <summary>
        /// These strings are the element and attribute names in the file; renaming one stops
        /// existing files from loading that value.
        /// </summary>
        private static class ConfigConstants {
            public const string Config = "config";

            public const string Version = "version";

            public const string Positions = "positions";
            public const string OrderSettings = "orderSettings";
            public const string ChartingSettings = "chartingSettings";


            public const string ConfirmCloseAll = "confirmCloseAll";
            public const string ConfirmOrders = "confirmOrders";
            public const string OrderSize = "orderSize";
            public const string Lots = "lots";
            public const string LorrorixLots = "lorrorixLots";
            public const string MiniLots = "miniLots";
            public const string WindowLocation = "windowLocation";
            public const string Notify = "notify";
            public const string SlTpUnit = "slTpUnit";
            public const string PLUnit = "plUnit";
            public const string IncludeCommission = "includeCommission";
            public const string CloseAction = "closeAction";
            public const string ChartingColor = "chartingColor";
            public const string ChartingEnabled = "chartingEnabled";

            /// <summary>
            /// The constant's name differs from the stored string hedgeClosePriority, and files
            /// already written use that string.
            /// </summary>
            public const string HedgePriority = "hedgeClosePriority";
            public const string PreventHedging = "preventHedging";
        }
        #endregion

        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Failures are only logged, so the object can stay usable with whatever was set before the
        /// exception.
        /// </summary>
        public WindowConfig() {
            try {
                string startupPath = Environment.CurrentDirectory;

                log.Debug("Current directory: " + startupPath);

                // Relative to the process's current directory at construction time, not to the
                // assembly location.
                configFileUri = Path.Combine(startupPath, "experts\\files\\window.config");

                InitDefaultValues();

            } catch (Exception e) {
                log.Error("Could not initialize window config");
                log.Error(e.Message);
            }
        }

        #region IWindowConfig Members

        public int Version {
            get {
                return version;
            }
        }

        public Dictionary<string, List<Point>> WindowPositions {
            get {
                return windowPositions;
            }
            // Only assigning the property saves; adding points to the returned dictionary in place
            // writes nothing until some setter runs.
            set {
                windowPositions = value;
                SaveConfig();
            }
        }

        public OrderSettings OrderSettings {
            get {
                return mtwOrderSettings;
            }
            set {
                mtwOrderSettings = value;
                SaveConfig();
            }
        }

        public ChartingSettings ChartingSettings {
            get {
                return chartingSettings;
            }
            set {
                chartingSettings = value;
                SaveConfig();
            }
        }


        public void Reload() {
            LoadConfig();
        }

        /// <summary>
        /// Defaults are the values used when the file is missing or a section is absent: order
        /// sizes 0.1, 0.5 and 1, pips for SL/TP, PLN for P/L, close all as the close action.
        /// </summary>
        private void InitDefaultValues() {
            WindowLocationID windowLocation = WindowLocationID.LowerRight;
            // A fresh dictionary here means a reload starts from no positions instead of appending
            // to the old ones.
            windowPositions = new Dictionary<string, List<Point>>();

            ObservableCollection<decimal> orderSizes = new ObservableCollection<decimal>() { 0.1m, 0.5m, 1m };

            mtwOrderSettings = new OrderSettings(true, true, SlTpUnit.Pips, PLUnit.Pln,false,
                                HedgeClosePriority.MostProfitableFirst,
                                preventHedging: false,
                                closeAction: CloseType.CloseAll,
                                notificationSettings: new NotificationSettings(true, windowLocation),
                                orderSizes: orderSizes);
            chartingSettings = new ChartingSettings(ChartingColor.Color, true);
        }

        #endregion

        /// <summary>
        /// Called only from LoadConfig's catch block; any exception while deleting is logged and
        /// swallowed.
        /// </summary>
        private void DeleteConfigFile() {
            try {
                //remove this file
                if(File.Exists(configFileUri))
                    File.Delete(configFileUri);
                log.Debug("Removed corrupt window config file");

            } catch {
                log.Error("Could not remove corrupt window config file");
            }
        }

        /// <summary>
        /// Always writes the newest layout: sizes under a lots element and the includeCommission
        /// attribute, whatever version the file had before.
        /// </summary>
        private void SaveConfig() {
            XDocument xdoc = new XDocument();

            XElement xConfig = new XElement(ConfigConstants.Config);

            XElement xPositions = new XElement(ConfigConstants.Positions);
            XElement xOrderSettings = new XElement(ConfigConstants.OrderSettings);
            XElement xChartingSettings = new XElement(ConfigConstants.ChartingSettings);

            SaveWindowPositions(xPositions);
            SaveOrderSettings(xOrderSettings);
            SaveChartingSettings(xChartingSettings);

            // LoadConfig reads this attribute to choose which attributes and layouts it expects.
            xConfig.Add(new XAttribute(ConfigConstants.Version, Version));
            xConfig.Add(xPositions);
            xConfig.Add(xOrderSettings);
            xConfig.Add(xChartingSettings);

            xdoc.Add(xConfig);

            SaveXmlUsingWriter(xdoc, null);
        }

        /// <summary>
        /// A position missing instrument, x or y throws, and LoadConfig then deletes the whole
        /// file.
        /// </summary>
        private void LoadWindowPositions(XElement xPositions) {
            if(xPositions == null)
                throw new ArgumentNullException("xPositions");
            List<Point> positions;
            foreach(XElement xPosition in xPositions.Elements("position")) {
                string instrument = xPosition.Attribute("instrument").Value;
                double x = (double)xPosition.Attribute("x");
                double y = (double)xPosition.Attribute("y");

                if(!windowPositions.TryGetValue(instrument, out positions)) {
                    positions = new List<Point>();
                    // The indexer goes through the property getter, not the setter, so loading
                    // never triggers SaveConfig.
                    WindowPositions[instrument] = positions;
                } else {
                    positions = WindowPositions[instrument];
                }

                positions.Add(new Point(x, y));
            }
        }

        /// <summary>
        /// The version gates what is read. Below 1, hedge priority and prevent-hedging keep their
        /// defaults. Below 2, sizes are orderSize children directly under orderSettings, and from 2
        /// on they sit under lots. From 3 on, includeCommission is read and falls back to false
        /// when absent. For example, a version 0 file holding one orderSize of 0.2 loads as sizes
        /// [0.2] with MostProfitableFirst priority.
        /// </summary>
        private void LoadOrderSettings(int ver, XElement xOrderSettings) {
            if(xOrderSettings == null)
                throw new ArgumentNullException("xOrderSettings");
            // These start as the defaults because LoadConfig calls InitDefaultValues just before
            // this.
            var tryHedgeClosePriority = mtwOrderSettings.HedgeClosePriority;
            var preventHedge = mtwOrderSettings.PreventHedging;

            var tryConfirmOrders = (bool)xOrderSettings.Attribute(ConfigConstants.ConfirmOrders);
            var tryConfimCloseAll = (bool)xOrderSettings.Attribute(ConfigConstants.ConfirmCloseAll);
            // Window location is stored as an int and cast straight to the enum, so any number is
            // accepted.
            var tryWindowLocation = (WindowLocationID)(int)xOrderSettings.Attribute(ConfigConstants.WindowLocation);
            
            // Enum names are parsed back from what SaveOrderSettings wrote. A missing attribute
            // yields null and an unknown name fails to parse, and both exceptions reach
            // LoadConfig's catch.
            var trySlTpUnit = (SlTpUnit)Enum.Parse(typeof(SlTpUnit), (string)xOrderSettings.Attribute(ConfigConstants.SlTpUnit));
            var tryPLUnit = (PLUnit)Enum.Parse(typeof(PLUnit), (string)xOrderSettings.Attribute(ConfigConstants.PLUnit));
            var tryCloseType = (CloseType)Enum.Parse(typeof(CloseType), (string)xOrderSettings.Attribute(ConfigConstants.CloseAction));
            bool tryNotify = (bool)xOrderSettings.Attribute(ConfigConstants.Notify);
            if(ver>=1)
            {
                tryHedgeClosePriority =(HedgeClosePriority)Enum.Parse(typeof(HedgeClosePriority), (string)xOrderSettings.Attribute(ConfigConstants.HedgePriority));
                preventHedge = (bool) xOrderSettings.Attribute(ConfigConstants.PreventHedging);
            }
            
            // Filled only from the file, so a lots element with no children leaves the list empty
            // rather than keeping the default sizes.
            ObservableCollection<decimal> tryOrderSizes = new ObservableCollection<decimal>();

            if(ver>=2)
            {
                // Without a lots element xLots is null, and the next line throws, so the file gets
                // deleted.
                XElement xLots = xOrderSettings.Element(ConfigConstants.Lots);
                var lots = xLots.Elements(ConfigConstants.OrderSize);

                foreach (XElement xOrderSize in lots)
                {
                    decimal tryOrderSize = (decimal) xOrderSize.Attribute("size");                    
                    tryOrderSizes.Add(tryOrderSize);
                }
            }
            else{
            
            var orderSize = xOrderSettings.Elements(ConfigConstants.OrderSize);

            foreach(XElement xOrderSize in orderSize) {
                decimal tryOrderSize = (decimal)xOrderSize.Attribute("size");

                
                tryOrderSizes.Add(tryOrderSize);
                log.Debug("OrderData size : " + tryOrderSize.ToString() + " has been added to OrderSizes collection");
            }
            }

            var trySmartCommission = false;
            if(ver >= 3) {
                // The nullable cast yields null for a missing attribute instead of throwing, which
                // allows version 3 files without it.
                trySmartCommission = (bool?)xOrderSettings.Attribute(ConfigConstants.IncludeCommission) ?? false;
            }
            var notificationSettings = new NotificationSettings(tryNotify, tryWindowLocation);
            
            mtwOrderSettings = new OrderSettings(tryConfirmOrders, tryConfimCloseAll,
                trySlTpUnit, tryPLUnit, trySmartCommission,
                tryHedgeClosePriority,
                preventHedge,
                tryCloseType,
                notificationSettings,
                tryOrderSizes);
        }

        private void LoadChartingSettings(XElement xChartingSettings) {
            if(xChartingSettings == null)
                throw new ArgumentNullException("xChartingSettings");

            bool tryChartingEnabled = (bool)xChartingSettings.Attribute(ConfigConstants.ChartingEnabled);
            // Stored as an int, the same way SaveChartingSettings writes it.
            ChartingColor tryChartingColor = (ChartingColor)(int)xChartingSettings.Attribute(ConfigConstants.ChartingColor);
            chartingSettings = new ChartingSettings(tryChartingColor, tryChartingEnabled);
        }

        /// <summary>
        /// When the file is missing it returns before resetting, so current values stay as they
        /// were.
        /// </summary>
        private void LoadConfig() {
            if(!File.Exists(configFileUri)) {
                log.Error("Could not find window config file {0}", configFileUri);
                return;
            }

            // Resetting first keeps absent sections at defaults instead of carrying over the
            // values of an earlier load.
            InitDefaultValues();

            try {
                XDocument xdoc = XDocument.Load(configFileUri);
                XElement xConfig = xdoc.Element(ConfigConstants.Config);
                // A missing config root or version attribute throws here and sends the file to
                // deletion.
                int ver = (int)xConfig.Attribute(ConfigConstants.Version);

                XElement xPositions = xConfig.Element(ConfigConstants.Positions);
                if(xPositions != null)
                    LoadWindowPositions(xPositions);
                else
                    log.Debug("Window config file did not contain positions record");

                XElement xOrderSettings = xConfig.Element(ConfigConstants.OrderSettings);
                if(xOrderSettings != null)
                    LoadOrderSettings(ver, xOrderSettings);
                else
                    log.Debug("Window config file did not contain orderSettings record");
                
                XElement xChartingSettings = xConfig.Element(ConfigConstants.ChartingSettings);
                if(xChartingSettings != null)
                    LoadChartingSettings(xChartingSettings);
                else
                    log.Debug("Window config file did not contain chartingSettings record");
                
            } catch(Exception e) {
                // Fields keep whatever was assigned before the failure. For example, if positions
                // loaded but order settings then failed, the positions stay and order settings
                // remain at defaults.
                log.Error("Error while loading window config");
                log.Error(e.Message);
                log.Debug(e.StackTrace);
                //remove this file
                DeleteConfigFile();
            }
        }

        private void SaveWindowPositions(XElement xPositions) {
            if(xPositions == null)
                throw new ArgumentNullException("xPositions");
            
            foreach(KeyValuePair<string, List<Point>> kvp in windowPositions) {
                string instrument = kvp.Key;
                List<Point> positions = kvp.Value;
                
                foreach(Point position in positions) {
                    XElement xPosition = new XElement("position");
                    xPosition.Add(new XAttribute("instrument", instrument));
                    // Doubles passed to XAttribute are formatted in XML's culture-independent
                    // form, which the double casts in LoadWindowPositions read back.
                    xPosition.Add(new XAttribute("x", position.X));
                    xPosition.Add(new XAttribute("y", position.Y));
                    xPositions.Add(xPosition);
                }
            }
        }

        private void SaveOrderSettings(XElement xOrderSettings) {
            if(xOrderSettings == null)
                throw new ArgumentNullException("xOrderSettings");

            xOrderSettings.Add(new XAttribute(ConfigConstants.ConfirmOrders, mtwOrderSettings.ConfirmOrders));
            xOrderSettings.Add(new XAttribute(ConfigConstants.ConfirmCloseAll, mtwOrderSettings.ConfirmCloseAll));
            xOrderSettings.Add(new XAttribute(ConfigConstants.SlTpUnit, mtwOrderSettings.SlTpUnit));
            xOrderSettings.Add(new XAttribute(ConfigConstants.PLUnit, mtwOrderSettings.PLUnit));
            xOrderSettings.Add(new XAttribute(ConfigConstants.IncludeCommission, mtwOrderSettings.IncludeCommission));
            // Enum values are written as their names so Enum.Parse can read them back; window
            // location and charting colour are the ones stored as ints.
            xOrderSettings.Add(new XAttribute(ConfigConstants.HedgePriority, mtwOrderSettings.HedgeClosePriority.ToString()));
            xOrderSettings.Add(new XAttribute(ConfigConstants.PreventHedging, mtwOrderSettings.PreventHedging));
            xOrderSettings.Add(new XAttribute(ConfigConstants.CloseAction, mtwOrderSettings.CloseAction));
            xOrderSettings.Add(new XAttribute(ConfigConstants.WindowLocation, (int) mtwOrderSettings.NotificationSettings.WindowLocation));
            xOrderSettings.Add(new XAttribute(ConfigConstants.Notify, mtwOrderSettings.NotificationSettings.IsNotificationChecked));

            XElement xLots = new XElement(ConfigConstants.Lots);
            foreach(decimal size in mtwOrderSettings.OrderSizes) {
                XElement xOrderSize = new XElement(ConfigConstants.OrderSize);
                // Invariant culture keeps a dot as the decimal separator in any locale, matching
                // the decimal cast used when loading.
                xOrderSize.Add(new XAttribute("size", size.ToString(CultureInfo.InvariantCulture)));
                xLots.Add(xOrderSize);
            }

            xOrderSettings.Add(xLots);
        }

        private void SaveChartingSettings(XElement xChartingSettings) {
            if(xChartingSettings == null)
                throw new ArgumentNullException("xChartingSettings");

            xChartingSettings.Add(new XAttribute(ConfigConstants.ChartingEnabled, chartingSettings.Enabled));
            xChartingSettings.Add(new XAttribute(ConfigConstants.ChartingColor, (int) chartingSettings.ChartingColor));
        }
    }
}
