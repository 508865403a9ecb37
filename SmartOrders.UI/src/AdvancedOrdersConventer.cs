/*
 * Converts between advanced order domain objects and their view models by dispatching on
 * AdvancedOrderType. One-cancels-the-other orders go to an OcoConventer, and close-on-time,
 * close-on-equity and close-on-result orders go to a CloseOnParamConverter. Both helpers are built
 * once in the constructor and reused, so they see the same providers and settings dictionary
 * passed in here. The list methods run the single-item conversions over a collection and drop null
 * results. The update methods copy state in place onto an existing object instead of creating a
 * new one.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using NLog;
using SmartOrders.MT4;
using SmartOrders.Config;
using SmartOrders.Enums;
using SmartOrders.Orders;
using SmartOrders.UI.ViewModels;


namespace SmartOrders.UI
{
    /// <summary>
    /// Class converting Advanced Orders
    /// to AdvancedOrderViewModels
    /// and back.
    /// Uses appropriate concretes.
    /// </summary>
    class AdvancedOrdersConventer : IAdvancedOrdersConventer
    {
        #region fields

        private OcoConventer ocoConverter;
        private CloseOnParamConverter closeOnParamConverter;
        private static NLog.Logger log = LogManager.GetCurrentClassLogger();

        private readonly IInstrumentInfoProvider instrumentInfoProvider;
        private readonly IQuoteAggregator quoteAggregator;
       /// <summary>
       /// The OCO helper receives this same dictionary reference, so entries added to it later are
       /// visible there too.
       /// </summary>
       protected Dictionary<string, InstrumentSettings> instrumentsSettings;

        #endregion fields

        public AdvancedOrdersConventer(IInstrumentInfoProvider instrumentInfoProvider, IQuoteAggregator quoteAggregator, 
              IOrdersProvider ordersProvider, Dictionary<string, InstrumentSettings>  instrumentsSettings)
        {
            this.instrumentInfoProvider = instrumentInfoProvider;
            this.quoteAggregator = quoteAggregator;
            this.instrumentsSettings = instrumentsSettings;

            ocoConverter = new OcoConventer(instrumentInfoProvider, quoteAggregator, instrumentsSettings);
            // The close-on-parameter helper needs only the orders provider; instrument data and
            // quotes go to the OCO helper alone.
            closeOnParamConverter = new CloseOnParamConverter(ordersProvider);
        }

        /// <summary>
        /// Builds domain orders in collection order and skips null results. A view model of an
        /// unhandled type makes CreateAdvancedOrder throw, which aborts the whole list.
        /// </summary>
        public List<AdvancedOrder> CreateAdvancedOrders(ObservableCollection<AdvancedOrderViewModel> observableCollection)
        {
            var result = new List<AdvancedOrder>();
            foreach (var vm in observableCollection)
            {
              var ao = CreateAdvancedOrder(vm);
              if (ao != null)
                result.Add(ao);
            }
            return result;
        }

        /// <summary>
        /// Unlike CreateAdvancedOrders, an unhandled order type does not throw here:
        /// CreateAdvancedOrderViewModel returns null and that order is simply left out of the
        /// result.
        /// </summary>
        public ObservableCollection<AdvancedOrderViewModel> CreateAdvancedOrderViewModels(List<AdvancedOrder> advancedOrdersList)
        {
          var result = new ObservableCollection<AdvancedOrderViewModel>();
          foreach (var ao in advancedOrdersList)
          {
            var vm = CreateAdvancedOrderViewModel(ao);
            if (vm != null)
              result.Add(vm);
          }
          return result;
        }


        /// <summary>
        /// Picks the helper from the view model's type; any value outside the four handled types
        /// throws InvalidOperationException.
        /// </summary>
        public AdvancedOrder CreateAdvancedOrder(AdvancedOrderViewModel vm)
        {
            switch(vm.AdvancedOrderType)
            {
                case AdvancedOrderType.OneCancelsTheOther:
                    return ocoConverter.CreateAdvancedOrder(vm);
                case AdvancedOrderType.CloseOnTime:
                case AdvancedOrderType.CloseOnEquity:
                case AdvancedOrderType.CloseOnResult:
                    return closeOnParamConverter.CreateAdvancedOrder(vm);
                default:
                    throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// An unhandled type falls through the switch, so null is returned rather than an
        /// exception.
        /// </summary>
        public AdvancedOrderViewModel CreateAdvancedOrderViewModel(AdvancedOrder ao)
        {
            AdvancedOrderViewModel result = null;
            switch (ao.AdvancedOrderType)
            {
                case AdvancedOrderType.OneCancelsTheOther:
                    result = ocoConverter.CreateAdvancedOrderViewModel(ao);
                    break;
                case AdvancedOrderType.CloseOnTime:
                case AdvancedOrderType.CloseOnEquity:
                case AdvancedOrderType.CloseOnResult:
                    result = closeOnParamConverter.CreateAdvancedOrderViewModel(ao);
                    break;
            }
            return result;
        }

        /// <summary>
        /// Dispatches on the view model's type, so vm and ao must be of the same kind: the helpers
        /// cast both arguments, and a mismatched pair fails at the cast.
        /// </summary>
        public void UpdateAdvancedOrder(AdvancedOrderViewModel vm, AdvancedOrder ao)
        {
            switch (vm.AdvancedOrderType)
            {
                case AdvancedOrderType.OneCancelsTheOther:
                    ocoConverter.UpdateAdvancedOrder(vm, ao);
                    break;
                case AdvancedOrderType.CloseOnTime:
                case AdvancedOrderType.CloseOnEquity:
                case AdvancedOrderType.CloseOnResult:
                    closeOnParamConverter.UpdateAdvancedOrder(vm, ao);
                    break;
                default:
                    throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// Dispatches on the domain order's type; an unhandled type leaves vm unchanged and raises
        /// no error.
        /// </summary>
        public void UpdateAdvancedOrderViewModel(AdvancedOrder ao, AdvancedOrderViewModel vm)
        {
            switch (ao.AdvancedOrderType)
            {
                case AdvancedOrderType.OneCancelsTheOther:
                    ocoConverter.UpdateAdvancedOrderViewModel(ao,vm);
                    break;
                case AdvancedOrderType.CloseOnTime:
                case AdvancedOrderType.CloseOnEquity:
                case AdvancedOrderType.CloseOnResult:
                    closeOnParamConverter.UpdateAdvancedOrderViewModel(ao,vm);
                    break;
            }
        }
    }
}
