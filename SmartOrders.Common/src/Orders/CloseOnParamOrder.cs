/*
 * Advanced order that holds close criteria: an optional time, an optional amount with its
 * condition, flags for closing everything, all market orders or all pending orders, and an
 * explicit list of orders. The properties change only in the constructor or in DeepCopyFrom.
 */
using SmartOrders.Enums;
using SmartOrders.MT4;
using System;
using System.Collections.Generic;

#nullable enable
namespace SmartOrders.Orders
{
    public class CloseOnParamOrder : AdvancedOrder
    {
        public DateTime? CloseTime { get; private set; }
        public decimal? CloseAmount { get; private set; }
        public OrderCondition? AmountCondition { get; private set; }
        public bool CloseAll { get; private set; }
        public bool CloseAllMarket { get; private set; }
        public bool CloseAllPending { get; private set; }
        public List<Meta4Order> OrdersToClose { get; private set; }

        /// <summary>
        /// The default instance has type None, no time or amount, every flag off and an empty list.
        /// </summary>
        public CloseOnParamOrder() 
            : this(AdvancedOrderType.None, null, null, null, false, false, false, null) { }

        public CloseOnParamOrder(
            AdvancedOrderType type,
            DateTime? closeTime,
            decimal? closeAmount,
            OrderCondition? amountCondition,
            bool closeAll,
            bool closeAllMarket,
            bool closeAllPending,
            List<Meta4Order>? ordersToClose)
        {
            this.AdvancedOrderType = type;
            this.CloseTime = closeTime;
            this.CloseAmount = closeAmount;
            this.AmountCondition = amountCondition;
            this.CloseAll = closeAll;
            this.CloseAllMarket = closeAllMarket;
            this.CloseAllPending = closeAllPending;
            // A null list becomes an empty one, so OrdersToClose is not null after construction.
            this.OrdersToClose = ordersToClose ?? new List<Meta4Order>();
        }

        public override void DeepCopyFrom(AdvancedOrder ao)
        {
            base.DeepCopyFrom(ao);

            CloseOnParamOrder? co = (CloseOnParamOrder)ao;
            if (co is null) return;

            CloseTime = co.CloseTime;
            CloseAmount = co.CloseAmount;
            AmountCondition = co.AmountCondition;
            CloseAll = co.CloseAll;
            CloseAllMarket = co.CloseAllMarket;
            CloseAllPending = co.CloseAllPending;
            // A new list is built so the copy's list can change independently, but its Meta4Order
            // elements are the same instances as in the source.
            OrdersToClose = new List<Meta4Order>();
            if (co.OrdersToClose != null)
            {
                foreach (Meta4Order i in co.OrdersToClose)
                {
                    OrdersToClose.Add(i);
                }
            }
        }
    }
}
