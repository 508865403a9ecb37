/*
 * Maps close-on-parameter orders (close on time, equity or result) between CloseOnParamOrder and
 * CloseOnParamViewModel. Creating either side builds an empty object and fills it through the
 * matching Update method, so the field mapping lives only in those two methods. Updating a domain
 * order builds a fresh CloseOnParamOrder from the view model and deep-copies it into the target
 * rather than setting fields one by one.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using NLog;
using SmartOrders.Enums;
using SmartOrders.Orders;
using SmartOrders.UI.ViewModels;
using SmartOrders.Utils;


namespace SmartOrders.UI
{
    class CloseOnParamConverter
    {
        private readonly IOrdersProvider ordersProvider;
        private static NLog.Logger log = LogManager.GetCurrentClassLogger();

        public CloseOnParamConverter(IOrdersProvider ordersProvider)
        {
            this.ordersProvider = ordersProvider;
        }

        public CloseOnParamOrder CreateAdvancedOrder(AdvancedOrderViewModel vm)
        {
            var ao = new CloseOnParamOrder();
            UpdateAdvancedOrder(vm, ao);
            return ao;
        }

        /// <summary>
        /// The view model's constructor takes the order list, so that list is built first; a null
        /// OrdersToClose yields an empty collection. After the fields are filled, the view model is
        /// marked unmodified and a content change is sent with false, so a freshly loaded order
        /// does not appear edited.
        /// </summary>
        public CloseOnParamViewModel CreateAdvancedOrderViewModel(AdvancedOrder ao)
        {
            var closeOnParamOrder = (CloseOnParamOrder)ao;

            var ordersToClose = new ObservableCollection<CopOrderViewModel>();
            if (closeOnParamOrder.OrdersToClose != null)
            {
                foreach(var mt4order in closeOnParamOrder.OrdersToClose)
                {
                    ordersToClose.Add(new CopOrderViewModel(mt4order));
                }
            }

            var vm = new CloseOnParamViewModel(ordersProvider, closeOnParamOrder.AdvancedOrderType, ordersToClose);

            UpdateAdvancedOrderViewModel(ao,vm);
            vm.IsModified = false;
            vm.SendContentChanged(false);
            return vm;
        }

        public void UpdateAdvancedOrder(AdvancedOrderViewModel vm, AdvancedOrder ao)
        {
            var closeOnParamVm = (CloseOnParamViewModel)vm;
            var targetOrder = (CloseOnParamOrder)ao;

            // Fields that do not apply to the order type are stored as null: close-on-time keeps
            // only CloseTime, and the other types keep only the amount and condition. For example,
            // a CloseOnEquity view model with CloseAmount 500 gives CloseTime null and CloseAmount
            // 500. The explicit order list is dropped whenever CloseAll is set.
            var ao2 = new CloseOnParamOrder(closeOnParamVm.AdvancedOrderType, (vm.AdvancedOrderType != AdvancedOrderType.CloseOnTime) ? null : (DateTime?)closeOnParamVm.CloseTime,
                        (vm.AdvancedOrderType == AdvancedOrderType.CloseOnTime) ? null : (decimal?) closeOnParamVm.CloseAmount,
                        (vm.AdvancedOrderType == AdvancedOrderType.CloseOnTime) ? null : (OrderCondition?)closeOnParamVm.AmountCondition,
                        closeOnParamVm.CloseAll, closeOnParamVm.CloseAllMarket, closeOnParamVm.CloseAllPending,
                        closeOnParamVm.CloseAll ? null : closeOnParamVm.MT4OrdersToClose);
            ao2.IsRunning = vm.IsRunning;
            ao2.IsModified = vm.IsModified;
            ao2.ID = vm.ID;
            ao2.OrderName = vm.OrderShortName;

            // Copying into the caller's object updates it in place, so any other references to ao
            // see the new values.
            targetOrder.DeepCopyFrom(ao2);
        }

        public void UpdateAdvancedOrderViewModel(AdvancedOrder ao, AdvancedOrderViewModel vm)
        {
            var closeOnParamVm = (CloseOnParamViewModel)vm;
            var closeOnParamOrder = (CloseOnParamOrder)ao;

            closeOnParamVm.ID = closeOnParamOrder.ID;
            closeOnParamVm.OrderShortName = closeOnParamOrder.OrderName;
            closeOnParamVm.IsRunning = closeOnParamOrder.IsRunning;
            closeOnParamVm.IsModified = closeOnParamOrder.IsModified;
            vm.OrderFullName = closeOnParamOrder.AdvancedOrderType.GetLongDescription();
            closeOnParamVm.CloseAll = closeOnParamOrder.CloseAll;
            closeOnParamVm.CloseAllMarket = closeOnParamOrder.CloseAllMarket;
            closeOnParamVm.CloseAllPending = closeOnParamOrder.CloseAllPending;
            // Missing values map to placeholders: DateTime.MinValue, 0 and OrderCondition.GreaterEqual,
            // since the view model fields are not nullable.
            closeOnParamVm.CloseTime = closeOnParamOrder.CloseTime.HasValue ? closeOnParamOrder.CloseTime.Value : DateTime.MinValue;
            closeOnParamVm.CloseAmount = closeOnParamOrder.CloseAmount.HasValue ? closeOnParamOrder.CloseAmount.Value : 0;
            closeOnParamVm.AmountCondition = closeOnParamOrder.AmountCondition.HasValue ? closeOnParamOrder.AmountCondition.Value : OrderCondition.GreaterEqual;
            // The list of selectable conditions is rebuilt from every OrderCondition value on each
            // update.
            closeOnParamVm.AmountConditions = Enum.GetValues(typeof(OrderCondition)).Cast<OrderCondition>().ToList();
        }
    }
}
