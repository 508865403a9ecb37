/*
 * Bundles an instrument's bid and ask prices, its info and settings, order sizes and several
 * service references into one message, so a receiver gets everything it needs through one object.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using SmartOrders.Config;

namespace SmartOrders.UI.Messages
{
    public class AdvancedFunctionsMessage : ObservableObject
    {
        #region Constructors

        /// <summary>
        /// Leaves every property at its default, including OrderSizes as null, unlike the full
        /// constructor.
        /// </summary>
        public AdvancedFunctionsMessage() { }

        public AdvancedFunctionsMessage(
            string instrument,
            decimal bidPrice,
            decimal askPrice,
            IInstrumentInfoProvider instrumentInfoProvider,
            IAdvancedOrdersManager advancedOrdersManager,
            IQuoteAggregator quoteAggregator,
            IOrdersProvider ordersProvider,
            ISOConfig soConfig,
            InstrumentInfo instrumentInfo,
            InstrumentSettings instrumentSettings = null,
            ObservableCollection<decimal> orderSizes = null)
        {
            Instrument = instrument;
            BidPrice = bidPrice;
            AskPrice = askPrice;
            InstrumentInfoProvider = instrumentInfoProvider;
            AdvancedOrdersManager = advancedOrdersManager;
            QuoteAggregator = quoteAggregator;
            OrdersProvider = ordersProvider;
            SOConfig = soConfig;
            InstrumentInfo = instrumentInfo;
            InstrumentSettings = instrumentSettings;
            // A missing list becomes an empty collection, so receivers can enumerate or add sizes
            // without a null check.
            OrderSizes = orderSizes ?? new ObservableCollection<decimal>();
        }

        #endregion

        #region Properties

        public string Instrument { get; private set; }

        public decimal BidPrice { get; private set; }

        public decimal AskPrice { get; private set; }

        /// <summary>
        /// The service properties have no setter, so only the full constructor can supply them.
        /// </summary>
        public IInstrumentInfoProvider InstrumentInfoProvider { get; }

        public IAdvancedOrdersManager AdvancedOrdersManager { get; }

        public IQuoteAggregator QuoteAggregator { get; }

        public IOrdersProvider OrdersProvider { get; }

        public ISOConfig SOConfig { get; }

        public InstrumentInfo InstrumentInfo { get; private set; }

        /// <summary>
        /// InstrumentSettings and OrderSizes stay settable after construction, and no constructor
        /// sets InternalId, so the sender assigns it afterwards.
        /// </summary>
        public InstrumentSettings InstrumentSettings { get; set; }

        public ObservableCollection<decimal> OrderSizes { get; set; }

        /// <summary>
        /// The sending panel's InternalId: the token its dialogs (MDialogMessage) are received on.
        /// </summary>
        public string InternalId { get; set; }

        #endregion
    }
}
