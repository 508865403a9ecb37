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
        private readonly IOrdersProvider aosProvider;
        private static NLog.Logger log = LogManager.GetCurrentClassLogger();

        public CloseOnParamConverter(IOrdersProvider aosProvider)
        {
            this.aosProvider = aosProvider;
        }

        public CloseOnParamOrder CreateAdvancedOrder(AdvancedOrderViewModel vm)
        {
            var ao = new CloseOnParamOrder();
            UpdateAdvancedOrder(vm, ao);
            return ao;
        }

        /// <summary>
        /// The order must really be a CloseOnParamOrder; the cast throws otherwise. A null list of
        /// orders to close gives an empty collection.
        /// </summary>
        public CloseOnParamViewModel CreateAdvancedOrderViewModel(AdvancedOrder ao)
        {
            var aoon = (CloseOnParamOrder)ao;

            var ordersToClose = new ObservableCollection<CopOrderViewModel>();
            if (aoon.OrdersToClose != null)
            {
                foreach(var mt4order in aoon.OrdersToClose)
                {
                    ordersToClose.Add(new CopOrderViewModel(mt4order));
                }
            }

            var vm = new CloseOnParamViewModel(aosProvider, aoon.AdvancedOrderType, ordersToClose);

            // Copying values into the view model marks it modified, so the flag and change
            // notification are reset afterwards to show a freshly loaded order as unchanged.
            UpdateAdvancedOrderViewModel(ao,vm);
            vm.IsModified = false;
            vm.SendContentChanged(false);
            return vm;
        }

        public void UpdateAdvancedOrder(AdvancedOrderViewModel vm, AdvancedOrder ao)
        {
            var forder = (CloseOnParamViewModel)vm;
            var NonConcreteOrder = (CloseOnParamOrder)ao;

            // Only one trigger is kept: CloseOnTime stores a time and clears amount and condition,
            // every other type does the reverse. With CloseAll set the explicit list of orders is
            // dropped.
            var ao2 = new CloseOnParamOrder(forder.AdvancedOrderType, (vm.AdvancedOrderType != AdvancedOrderType.CloseOnTime) ? null : (DateTime?)forder.CloseTime,
                        (vm.AdvancedOrderType == AdvancedOrderType.CloseOnTime) ? null : (decimal?) forder.CloseAmount,
                        (vm.AdvancedOrderType == AdvancedOrderType.CloseOnTime) ? null : (OrderCondition?)forder.AmountCondition,
                        forder.CloseAll, forder.CloseAllMarket, forder.CloseAllPending,
                        forder.CloseAll ? null : forder.MT4OrdersToClose);
            ao2.IsRunning = vm.IsRunning;
            ao2.IsModified = vm.IsModified;
            ao2.ID = vm.ID;
            ao2.OrderName = vm.OrderShortName;

            // The existing instance is overwritten in place so callers holding a reference to ao
            // see the new values.
            NonConcreteOrder.DeepCopyFrom(ao2);
        }

        public void UpdateAdvancedOrderViewModel(AdvancedOrder ao, AdvancedOrderViewModel vm)
        {
            var vm2 = (CloseOnParamViewModel)vm;
            var ao2 = (CloseOnParamOrder)ao;

            vm2.ID = ao2.ID;
            vm2.OrderShortName = ao2.OrderName;
            vm2.IsRunning = ao2.IsRunning;
            vm2.IsModified = ao2.IsModified;
            vm.OrderFullName = ao2.AdvancedOrderType.GetLongDescription();
            vm2.CloseAll = ao2.CloseAll;
            vm2.CloseAllMarket = ao2.CloseAllMarket;
            vm2.CloseAllPending = ao2.CloseAllPending;
            // Missing values map to placeholders: DateTime.MinValue, 0 and OrderCondition.GreaterEqual,
            // since the view model fields are not nullable.
            vm2.CloseTime = ao2.CloseTime.HasValue ? ao2.CloseTime.Value : DateTime.MinValue;
            vm2.CloseAmount = ao2.CloseAmount.HasValue ? ao2.CloseAmount.Value : 0;
            vm2.AmountCondition = ao2.AmountCondition.HasValue ? ao2.AmountCondition.Value : OrderCondition.GreaterEqual;
            // Rebuilt on every update so the picker always lists every OrderCondition value.
            vm2.AmountConditions = Enum.GetValues(typeof(OrderCondition)).Cast<OrderCondition>().ToList();
        }
    }
}
