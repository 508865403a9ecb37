/*
 * Holds the command, order, instrument and quote services passed in at construction. When
 * RegisterHelpers is called, it builds one new helper for each advanced order type from those
 * services.
 */
namespace SmartOrders.Domain.Helpers
{
    public class HelperFactory : IHelperFactory
    {
        ICommandManager commandManager;
        IOrdersProvider ordersProvider;
        IInstrumentInfoProvider instrumentProvider;
        IQuoteAggregator quoteAggregator;

        /// <summary>
        /// Arguments are stored as given with no null checks, so a null service is passed on to
        /// every helper built later.
        /// </summary>
        public HelperFactory(ICommandManager cm, IOrdersProvider op, IInstrumentInfoProvider ip, IQuoteAggregator qp)
        {
            commandManager = cm;
            ordersProvider = op;
            instrumentProvider = ip;
            quoteAggregator = qp;
        }

        /// <summary>
        /// Profit and loss closing share the same helper type but each get their own instance bound
        /// to aom.Capital.
        /// </summary>
        public void RegisterHelpers(IAdvancedOrdersManager aom)
        {
            aom.RegisterHelper(AdvancedOrderType.CloseOnEquity, new CloseOnCapitalHelper(commandManager, ordersProvider, instrumentProvider, aom.Capital));
            aom.RegisterHelper(AdvancedOrderType.CloseOnResult, new CloseOnCapitalHelper(commandManager, ordersProvider, instrumentProvider, aom.Capital));
            aom.RegisterHelper(AdvancedOrderType.CloseOnTime, new CloseOnTimeHelper(commandManager, ordersProvider, instrumentProvider));
            // OcoHelper takes the instrument provider before the orders provider, unlike the other
            // helpers, and is the only one given the quote aggregator.
            aom.RegisterHelper(AdvancedOrderType.OneCancelsTheOther, new OcoHelper(commandManager, instrumentProvider, ordersProvider, quoteAggregator));
        }
    }
}
