/*
 * Keeps a per-account list of advanced orders (OCO pairs and close-on-time, close-on-equity and
 * close-on-result orders) and mirrors it to an XML file. LoadOrders first sets the file path from
 * the account number and the demo flag, then LoadConfig empties the list and rebuilds it from each
 * child of config/advancedOrders. Saving happens as a side effect of SaveOrders assigning the
 * private AdvancedOrders property, which rewrites the whole file through the base class writer.
 * Until a path is set, Reload only empties the list, and a save writes nothing and only logs the
 * errors. A file that fails to parse is deleted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using NLog;
using SmartOrders.Enums;
using SmartOrders.MT4;
using SmartOrders.Orders;

namespace SmartOrders.Domain
{
    /// <summary>
    /// Manages saving and loading the advanced orders configuration for SmartOrders.
    /// </summary>
    public class AdvancedOrdersConfig : ConfigBase, IAdvancedOrdersConfig, IConfig
    {
        // Logger for logging debug information and errors
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        // Internal list to store advanced orders
        private List<AdvancedOrder> advancedOrders;

        /// <summary>
        /// Constructor logs the current directory and initializes default configuration values.
        /// </summary>
        public AdvancedOrdersConfig()
        {
            string currentDirectory = Environment.CurrentDirectory;
            log.Debug("Current directory: " + currentDirectory);
            // The list starts empty, so GetOrders returns an empty list rather than null before
            // any load.
            InitDefaultValues();
        }

        // Property representing advanced orders with getter and setter
        private List<AdvancedOrder> AdvancedOrders
        {
            get => advancedOrders;
            set
            {
                // The field is assigned before SaveConfig runs because SaveConfig serializes the
                // field, not the value passed in.
                advancedOrders = value;
                // Every assignment rewrites the whole file, so saving one changed order costs a
                // full rewrite.
                SaveConfig();
            }
        }

        public int Version { get; private set; }
        /// <summary>
        /// Reloads the configuration by loading from the file.
        /// </summary>
        public void Reload()
        {
            // Rereads the path set by the last LoadOrders and replaces the in-memory list,
            // dropping any changes that were not passed to SaveOrders.
            LoadConfig();
        }
        /// <summary>
        /// Saves the given list of advanced orders.
        /// </summary>
        public void SaveOrders(List<AdvancedOrder> ao)
        {
            // The caller's list is stored by reference. Later changes to it show up in GetOrders,
            // but they reach the file only on the next SaveOrders.
            AdvancedOrders = ao;
        }
        /// <summary>
        /// Returns the saved advanced orders.
        /// </summary>
        public List<AdvancedOrder> GetOrders()
        {
            // Returns the live list, not a copy. LoadConfig replaces it with a new instance, so a
            // list obtained before a reload no longer matches the loaded data.
            return advancedOrders;
        }
        // Configuration constants centralizing XML element names
        private static class ConfigConstants
        {
            /// <summary>
            /// GetOCO and GetCloseOnParamOrder write "OCO" and "COP" as literals, and
            /// LoadAdvancedOrders compares against a literal "OCO". A rename here must also be made
            /// in those places, or saved files will not load.
            /// </summary>
            public const string AdvancedOrders = "advancedOrders";
            public const string OCO = "OCO";
            public const string CloseOnParamOrder = "COP";
            public const string Config = "config";
        }
        /// <summary>
        /// Saves the advanced orders configuration to the XML file.
        /// </summary>
        private void SaveConfig()
        {
            // Errors from building the XML are logged at debug level and swallowed, and
            // SaveXmlUsingWriter swallows its own write errors too, so the caller never learns
            // that a save failed.
            try
            {
                XDocument xDoc = new XDocument();
                XElement xConfig = new XElement(ConfigConstants.Config);
                XElement xAdvancedOrders = new XElement(ConfigConstants.AdvancedOrders);

                // The resulting file shape is <config><advancedOrders>…</advancedOrders></config>,
                // which is exactly the shape LoadConfig looks for.
                SaveAdvancedOrders(xAdvancedOrders);
                xConfig.Add(xAdvancedOrders);
                xDoc.Add(xConfig);
                SaveXmlUsingWriter(xDoc);

                log.Debug("Config has been saved.");
            }
            catch (Exception ex)
            {
                log.Debug(ex.Message);
            }
        }
        /// <summary>
        /// Loads advanced orders from configuration file.
        /// </summary>
        public void LoadOrders(int accountNumber, bool isDemo)
        {
            SetConfigFileUri(accountNumber, isDemo);
            // The path must be set before loading, because LoadConfig, Reload and every save use
            // configFileUri.
            LoadConfig();
        }
        /// <summary>
        /// Loads the advanced orders configuration from the XML file.
        /// </summary>
        private void LoadConfig()
        {
            // The list is reset first, so a missing or unreadable file leaves an empty list
            // instead of the previous account's orders.
            advancedOrders = new List<AdvancedOrder>();

            if (!File.Exists(configFileUri))
            {
                log.Error("Could not find config file {0}", configFileUri);
                return;
            }

            try
            {
                XDocument xDoc = XDocument.Load(configFileUri);
                if (xDoc == null) throw new ArgumentNullException("xDoc");
                var xConfig = xDoc.Element(ConfigConstants.Config);
                // A missing root element goes to the catch block below, so the file is deleted.
                if (xConfig == null) throw new ArgumentNullException("xConfig");

                var xAdvancedOrders = xConfig.Element(ConfigConstants.AdvancedOrders);
                // A file with a root but no advancedOrders element is kept, and the list stays
                // empty.
                if (xAdvancedOrders != null)
                {
                    LoadAdvancedOrders(xAdvancedOrders);
                }
                else
                {
                    log.Debug("Config file did not contain advancedOrders record");
                }
                log.Debug("Loaded Advanced functions config file.");
            }
            catch (Exception ex)
            {
                log.Error("Error while loading config");
                log.Error(ex.Message);
                // Any parse error, including a failed attribute cast inside a single order,
                // deletes the whole file. Orders added before the error stay in the list.
                DeleteConfigFile();
            }
        }
        /// <summary>
        /// Saves each advanced order into the XML structure.
        /// </summary>
        private void SaveAdvancedOrders(XElement xOrderSettings)
        {
            foreach (var advancedOrder in advancedOrders)
            {
                // Order types not named in these cases produce no element and are left out of the
                // file.
                switch (advancedOrder.AdvancedOrderType)
                {
                    case AdvancedOrderType.OneCancelsTheOther:
                        // The cast assumes AdvancedOrderType matches the runtime class. If it does
                        // not, the InvalidCastException is caught in SaveConfig before anything is
                        // written, so the existing file is left unchanged.
                        XElement xoco = GetOCO((OCO)advancedOrder);
                        xOrderSettings.Add(xoco);
                        break;
                    case AdvancedOrderType.CloseOnTime:
                    case AdvancedOrderType.CloseOnEquity:
                    case AdvancedOrderType.CloseOnResult:
                        XElement xCOP = GetCloseOnParamOrder((CloseOnParamOrder)advancedOrder);
                        xOrderSettings.Add(xCOP);
                        break;
                }
            }
        }
        /// <summary>
        /// Generates XML element for a CloseOnParamOrder.
        /// </summary>
        private XElement GetCloseOnParamOrder(CloseOnParamOrder closeOnParamOrder)
        {
            var xCop = new XElement("COP");
            xCop.Add(new XAttribute("id", closeOnParamOrder.ID));
            xCop.Add(new XAttribute("orderName", closeOnParamOrder.OrderName));
            xCop.Add(new XAttribute("activated", closeOnParamOrder.IsRunning));
            // An enum written as an attribute is stored by member name, which is why
            // LoadCloseOnParamOrder reads it back with Enum.Parse.
            xCop.Add(new XAttribute("advancedOrderType", closeOnParamOrder.AdvancedOrderType));
            // The time is stored as ticks. DateTime.Kind is not stored, so a loaded time always
            // has Kind Unspecified.
            if (closeOnParamOrder.CloseTime != null)
                xCop.Add(new
                    XAttribute("closeTime", closeOnParamOrder.CloseTime.Value.Ticks));
            // Optional values are written only when present. On load they are read through
            // nullable casts, so an absent attribute comes back as null.
            if (closeOnParamOrder.CloseAmount != null)
                xCop.Add(new
                    XAttribute("closeAmount", closeOnParamOrder.CloseAmount.Value));
            if (closeOnParamOrder.AmountCondition != null)
                xCop.Add(new
                    XAttribute("amountCondition", closeOnParamOrder.AmountCondition));
            xCop.Add(new XAttribute("closeAll", closeOnParamOrder.CloseAll));
            xCop.Add(new XAttribute("closeAllMarket", closeOnParamOrder.CloseAllMarket));
            xCop.Add(new XAttribute("closeAllPending", closeOnParamOrder.CloseAllPending));
            // The child element is left out when the list is null or empty. In both cases loading
            // produces an empty list, so null does not survive a round trip.
            if (closeOnParamOrder.OrdersToClose != null && closeOnParamOrder.OrdersToClose.Any())
            {
                var xOrdersToClose = new XElement("ordersToClose");

                foreach (var order in closeOnParamOrder.OrdersToClose)
                {
                    var xOrderToClose = new XElement("orderToClose");
                    // Only id, symbol, lots, type and open price are stored for each order.
                    // LoadCloseOnParamOrder fills every other Meta4Order field with zero or
                    // DateTime.MinValue.
                    xOrderToClose.Add(new XAttribute("id", order.Order));
                    xOrderToClose.Add(new XAttribute("instrumentName", order.Symbol));
                    xOrderToClose.Add(new XAttribute("lotSize", order.Lots));
                    xOrderToClose.Add(new XAttribute("orderType", order.Type));
                    xOrderToClose.Add(new XAttribute("rate", order.OpenPrice));

                    xOrdersToClose.Add(xOrderToClose);
                }

                xCop.Add(xOrdersToClose);
            }

            return xCop;
        }
        /// <summary>
        /// Generates XML element for an OCO order.
        /// </summary>
        private XElement GetOCO(OCO oco)
        {
            var xOCO = new XElement("OCO");
            var xFirstOrder = new XElement("firstOrder");
            var xSecondOrder = new XElement("secondOrder");
            xOCO.Add(new XAttribute("orderName", oco.OrderName));
            xOCO.Add(new XAttribute("activated", oco.IsRunning));
            xOCO.Add(new XAttribute("id", oco.ID));
            // The attribute name spelling here must match the one LoadOCO reads, or loading throws
            // and the file is deleted.
            xOCO.Add(new XAttribute("userChangedOrdername", oco.UserChangedOrderName));

            xFirstOrder.Add(new XAttribute("instrumentName", oco.FirstOrder.InstrumentName));
            xFirstOrder.Add(new XAttribute("id", oco.FirstOrder.ID));
            xFirstOrder.Add(new XAttribute("lotSize", oco.FirstOrder.Lots));
            xFirstOrder.Add(new XAttribute("rate", oco.FirstOrder.OpenPrice));
            xFirstOrder.Add(new XAttribute("stopLoss", oco.FirstOrder.StopLoss));
            xFirstOrder.Add(new XAttribute("takeProfit", oco.FirstOrder.TakeProfit));
            // Unlike the COP enums, these are stored as integers. Renaming enum members is
            // harmless, but renumbering them changes what existing files load as.
            xFirstOrder.Add(new XAttribute("positionType", (int)oco.FirstOrder.PositionType));
            xFirstOrder.Add(new XAttribute("pendingType", (int)oco.FirstOrder.PendingType));

            xSecondOrder.Add(new XAttribute("instrumentName", oco.SecondOrder.InstrumentName));
            xSecondOrder.Add(new XAttribute("id", oco.SecondOrder.ID));
            xSecondOrder.Add(new XAttribute("lotSize", oco.SecondOrder.Lots));
            xSecondOrder.Add(new XAttribute("rate", oco.SecondOrder.OpenPrice));
            xSecondOrder.Add(new XAttribute("stopLoss", oco.SecondOrder.StopLoss));
            xSecondOrder.Add(new XAttribute("takeProfit", oco.SecondOrder.TakeProfit));
            xSecondOrder.Add(new XAttribute("positionType", (int)oco.SecondOrder.PositionType));
            xSecondOrder.Add(new XAttribute("pendingType", (int)oco.SecondOrder.PendingType));

            xOCO.Add(xFirstOrder);
            xOCO.Add(xSecondOrder);

            return xOCO;
        }

        /// <summary>
        /// Loads all advanced orders from the XML element.
        /// </summary>
        private void LoadAdvancedOrders(XElement xAdvancedOrders)
        {
            if (xAdvancedOrders == null) throw new ArgumentNullException("xAdvancedOrders");
            var xOCOs = xAdvancedOrders.Elements();
            if (xOCOs == null) return;

            foreach (XElement xOCO in xOCOs)
            {
                // Elements with any other name are ignored. Document order becomes list order.
                if (xOCO.Name == "OCO") LoadOCO(xOCO);
                else if (xOCO.Name == ConfigConstants.CloseOnParamOrder) LoadCloseOnParamOrder(xOCO);
            }
        }
        /// <summary>
        /// Loads a CloseOnParamOrder from XML element.
        /// </summary>
        private void LoadCloseOnParamOrder(XElement xCop)
        {
            var name = (string)xCop.Attribute("orderName");
            // Non-nullable casts throw when the attribute is missing. That makes activated, id,
            // advancedOrderType and the three closeAll flags required, and a missing one deletes
            // the file.
            var activated = (bool)xCop.Attribute("activated");
            var id = (long)xCop.Attribute("id");
            // Enum.Parse throws on a null or unknown name, which also ends in the file being
            // deleted.
            var aOType = (AdvancedOrderType)Enum.Parse(typeof(AdvancedOrderType), (string)xCop.Attribute("advancedOrderType"));
            DateTime? closeTime = null;
            // Ticks are turned back into a DateTime. For example, closeTime="0" gives
            // DateTime.MinValue.
            var ticks = (long?)xCop.Attribute("closeTime");
            if (ticks != null)
                closeTime = new DateTime(ticks.Value);
            var closeAmount = (decimal?)xCop.Attribute("closeAmount");
            OrderCondition? amountCondition = null;
            string orderCondition = (string)xCop.Attribute("amountCondition");
            if (orderCondition != null)
                amountCondition = (OrderCondition)Enum.Parse(typeof(OrderCondition), orderCondition);
            var closeAll = (bool)xCop.Attribute("closeAll");
            var closeAllMarket = (bool)xCop.Attribute("closeAllMarket");
            var closeAllPending = (bool)xCop.Attribute("closeAllPending");
            var closeOrders = new List<Meta4Order>();
            var xOrdersToClose = xCop.Element("ordersToClose");
            if (xOrdersToClose != null)
            {
                var xOrders = xOrdersToClose.Elements("orderToClose");
                if (xOrders != null)
                {
                    foreach (var xOrder in xOrders)
                    {
                        // The id is read as an int, while the order name, running flag and id of
                        // the parent come from the COP element itself.
                        var orderId = (int)xOrder.Attribute("id");
                        var instrument = (string)xOrder.Attribute("instrumentName");
                        var lotSize = (decimal)xOrder.Attribute("lotSize");
                        var orderCommand = (OrderCommand)Enum.Parse(typeof(OrderCommand), (string)xOrder.Attribute("orderType"));
                        var rate = (decimal)xOrder.Attribute("rate");
                        // The zeros and DateTime.MinValue stand in for the fields that
                        // GetCloseOnParamOrder does not write.
                        var order = new Meta4Order(instrument, orderId, orderCommand, lotSize, rate, 0, 0, 0, 0, 0, 0, 0, DateTime.MinValue);
                        closeOrders.Add(order);
                    }
                }
            }

            // Name, running state and id are set through the initializer, so they are assigned
            // after the constructor has run.
            var cop = new CloseOnParamOrder(aOType, closeTime, closeAmount, amountCondition, closeAll, closeAllMarket, closeAllPending, closeOrders)
            {
                OrderName = name,
                IsRunning = activated,
                ID = id
            };

            advancedOrders.Add(cop);
        }
        /// <summary>
        /// Loads an OCO order from XML element.
        /// </summary>
        private void LoadOCO(XElement xOco)
        {
            var name = (string)xOco.Attribute("orderName");
            var activated = (bool)xOco.Attribute("activated");
            // The userChangedOrdername attribute is required here. A file without it throws and is
            // deleted.
            var usernameChanged = (bool)xOco.Attribute("userChangedOrdername");
            var id = (long)xOco.Attribute("id");
            // If firstOrder or secondOrder is missing, the attribute reads throw a
            // NullReferenceException, which LoadConfig handles by deleting the file.
            var xFirstOrder = xOco.Element("firstOrder");
            // ReSharper disable once PossibleNullReferenceException
            var firstOrder = new OrderData((string)xFirstOrder.Attribute("instrumentName"),
                                           (int)xFirstOrder.Attribute("id"),
                                           (decimal)xFirstOrder.Attribute("lotSize"),
                                           (decimal)xFirstOrder.Attribute("rate"),
                                           (decimal)xFirstOrder.Attribute("stopLoss"),
                                           (decimal)xFirstOrder.Attribute("takeProfit"),
                                           (PositionType)(int)xFirstOrder.Attribute("positionType"),
                                           (PendingType)(int)xFirstOrder.Attribute("pendingType"));

            var xSecondOrder = xOco.Element("secondOrder");
            // ReSharper disable once PossibleNullReferenceException
            var secondOrder = new OrderData((string)xSecondOrder.Attribute("instrumentName"),
                                            (int)xSecondOrder.Attribute("id"),
                                            (decimal)xSecondOrder.Attribute("lotSize"),
                                            (decimal)xSecondOrder.Attribute("rate"),
                                            (decimal)xSecondOrder.Attribute("stopLoss"),
                                            (decimal)xSecondOrder.Attribute("takeProfit"),
                                            (PositionType)(int)xSecondOrder.Attribute("positionType"),
                                            (PendingType)(int)xSecondOrder.Attribute("pendingType"));

            var adOrder = new OCO(firstOrder, secondOrder)
            {
                OrderName = name,
                IsRunning = activated,
                ID = id,
                UserChangedOrderName = usernameChanged
            };

            advancedOrders.Add(adOrder);
        }

        /// <summary>
        /// Initializes default values for the advanced orders.
        /// </summary>
        private void InitDefaultValues()
        {
            // Create list of advanced orders
            advancedOrders = new List<AdvancedOrder>();
        }
        /// <summary>
        /// Deletes the configuration file if it is corrupt.
        /// </summary>
        private void DeleteConfigFile()
        {
            try
            {
                // Errors while deleting are logged and swallowed. The success message is logged
                // even when no file existed.
                if (File.Exists(configFileUri))
                {
                    File.Delete(configFileUri);
                }
                log.Debug("Removed corrupt config file");
            }
            catch
            {
                log.Error("Could not remove corrupt config file");
            }
        }

        private void SetConfigFileUri(int accountNumber, bool isDemo)
        {
            string currentDirectory = Environment.CurrentDirectory;
            // The file name combines the account number with D for demo or R for real. For
            // example, account 12345 on demo gives experts\files\advancedorders12345D.config under
            // the current directory.
            configFileUri = Path.Combine(currentDirectory, $@"experts\files\advancedorders{accountNumber}{(isDemo ? "D" : "R")}.config");
        }

    }
}
