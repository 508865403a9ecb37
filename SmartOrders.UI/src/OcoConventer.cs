/*
 * Maps one-cancels-the-other orders between OCO domain objects and OcoViewModel, each of which
 * holds a first and a second single order. Domain orders are rebuilt from view-model fields and
 * then deep-copied into the target. View models are filled by deep-copying each leg together with
 * that instrument's settings and info. A newly built view model also gets stop-loss and
 * take-profit starting values from current quotes and is then marked unmodified.
 */
using System.Collections.Generic;
using NLog;
using SmartOrders.Config;
using SmartOrders.Orders;
using SmartOrders.UI.ViewModels;


namespace SmartOrders.UI
{
    class OcoConventer
    {
        private readonly IInstrumentInfoProvider instrumentInfoProvider;
        private readonly IQuoteAggregator quoteAggregator;
        /// <summary>
        /// This is the caller's dictionary and is read only through TryGetValue, so an instrument
        /// missing from it yields a default settings value.
        /// </summary>
        Dictionary<string, InstrumentSettings> instrumentsSettings;
        private static NLog.Logger log = LogManager.GetCurrentClassLogger();

        public OcoConventer(IInstrumentInfoProvider instrumentInfoProvider, IQuoteAggregator quoteAggregator, Dictionary<string, InstrumentSettings> instrumentsSettings)
        {
            this.instrumentInfoProvider = instrumentInfoProvider;
            this.quoteAggregator = quoteAggregator;
            this.instrumentsSettings = instrumentsSettings;

        }

        /// <summary>
        /// returns OCO
        /// </summary>
        /// <param name="vm"></param>
        /// <returns></returns>
        public OCO CreateAdvancedOrder(AdvancedOrderViewModel vm)
        {
            var ao = new OCO();
            UpdateAdvancedOrder(vm, ao);
            return ao;
        }

        /// <summary>
        /// Creates OcoViewModel base on OCO
        /// </summary>
        /// <param name="ao"></param>
        /// <returns></returns>
        public OcoViewModel CreateAdvancedOrderViewModel(AdvancedOrder ao)
        {
            // The view model is constructed with just the order's ID; UpdateAdvancedOrderViewModel
            // then copies the legs, names and flags.
            var ao2 = (OCO)ao;

            var result = new OcoViewModel(ao2.ID, quoteAggregator, instrumentInfoProvider, instrumentsSettings);

            UpdateAdvancedOrderViewModel(ao2, result);

            // Runs after the legs are copied because SetStartingValues reads each leg's
            // PositionType.
            SetStartingValues(result.FirstOrder, ao2.FirstOrder.InstrumentName);
            SetStartingValues(result.SecondOrder, ao2.SecondOrder.InstrumentName);

            result.IsModified = false;
            result.SendContentChanged(false);
            return result;
        }

        /// <summary>
        /// Updates OCO by values in OcoViewModel
        /// </summary>
        /// <param name="vm"></param>
        /// <param name="ao"></param>
        public void UpdateAdvancedOrder(AdvancedOrderViewModel vm, AdvancedOrder ao)
        {
            // Each leg is copied field by field into a new OrderData.
            var osingle = new OrderData (((OcoViewModel)vm).FirstOrder.InstrumentName,
                        ((OcoViewModel)vm).FirstOrder.ID,
                        ((OcoViewModel)vm).FirstOrder.LotSize, 
                        ((OcoViewModel)vm).FirstOrder.Rate,
                        ((OcoViewModel)vm).FirstOrder.StopLoss, 
                        ((OcoViewModel)vm).FirstOrder.TakeProfit,
                        ((OcoViewModel)vm).FirstOrder.PositionType, 
                        ((OcoViewModel)vm).FirstOrder.PendingType);

            var osingle2 = new OrderData(((OcoViewModel)vm).SecondOrder.InstrumentName,
                        ((OcoViewModel)vm).SecondOrder.ID,
                        ((OcoViewModel)vm).SecondOrder.LotSize, 
                        ((OcoViewModel)vm).SecondOrder.Rate,
                        ((OcoViewModel)vm).SecondOrder.StopLoss, 
                        ((OcoViewModel)vm).SecondOrder.TakeProfit,
                        ((OcoViewModel)vm).SecondOrder.PositionType, 
                        ((OcoViewModel)vm).SecondOrder.PendingType);
            var oco = (OCO)ao;

            var ao2 = new OCO(osingle, osingle2);
            ao2.IsRunning = vm.IsRunning;
            ao2.IsModified = vm.IsModified;
            ao2.ID = vm.ID;
            ao2.UserChangedOrderName = vm.UserChangedOrderName;
            ao2.OrderName = vm.OrderShortName;
            // The separate OCO is deep-copied into the caller's object, so ao is updated in place.
            // Unlike the close-on-parameter mapping, UserChangedOrderName is carried over as well.
            oco.DeepCopyFrom(ao2);
        }

        /// <summary>
        /// Updates OcoViewModel from OCO
        /// </summary>
        /// <param name="ao"></param>
        /// <param name="vm"></param>
        public void UpdateAdvancedOrderViewModel(AdvancedOrder ao, AdvancedOrderViewModel vm)
        {
            var ao2 = (OCO)ao;
            var ovm = (OcoViewModel)vm;
            string i1 = ao2.FirstOrder.InstrumentName;
            string i2 = ao2.SecondOrder.InstrumentName;

            InstrumentSettings settings;

            // If the instrument is unknown, settings keeps its default value and the leg is copied
            // with it. The same variable is reused, so the second lookup overwrites it for the
            // second leg.
            instrumentsSettings.TryGetValue(i1, out settings);
            InstrumentInfo info = instrumentInfoProvider.TryGetInstrumentInfo(i1);
            ovm.FirstOrder.DeepCopyFrom(ao2.FirstOrder, settings, info);

            instrumentsSettings.TryGetValue(i2, out settings);
            info = instrumentInfoProvider.TryGetInstrumentInfo(i2);
            ovm.SecondOrder.DeepCopyFrom(ao2.SecondOrder, settings, info);
            ovm.IsRunning = ao2.IsRunning;
            ovm.IsModified = ao2.IsModified;
            ovm.OrderShortName = ao2.OrderName;
            ovm.ID = ao2.ID;
            ovm.UserChangedOrderName = ao2.UserChangedOrderName;
            // The instrument list is refreshed from the provider on every update.
            ovm.InstrumentList = instrumentInfoProvider.TryGetInstrumentNames();
        }

        /// <summary>
        /// Long legs start from the bid and all other legs from the ask, with stop loss and take
        /// profit getting the same value. If there is no quote for the instrument, the leg is left
        /// unchanged and a debug message is logged.
        /// </summary>
        private void SetStartingValues(OcoSingleOrderViewModel ovm, string instrumentName)
        {
            var q = quoteAggregator.TryGetQuote(instrumentName);
            if (q == null)
            {
                log.Debug("Failed to update order. No quotes for : " + instrumentName);
                return;
            }

            if (ovm.PositionType == Enums.PositionType.Long) 
            { 
              ovm.StopLossStartValue = q.Bid;
              ovm.TakeProfitStartValue = q.Bid;
            } else
            {
               ovm.StopLossStartValue = q.Ask;
               ovm.TakeProfitStartValue = q.Ask;
            }
        }
    }
}
