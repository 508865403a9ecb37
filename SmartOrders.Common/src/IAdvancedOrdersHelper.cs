/*
 * Declares a helper that adds, builds, starts, pauses, validates and clears advanced orders,
 * publishing Message values to subscribers through IObservable.
 */
using SmartOrders.Messages;
using SmartOrders.Orders;
using System;

namespace SmartOrders
{
    public interface IAdvancedOrdersHelper : IObservable<Message>
    {
        void AddOrder(AdvancedOrder ao);

        void Start(AdvancedOrder ao);
        void Pause(AdvancedOrder ao);

        void ValidateActiveOrders();
        AdvancedOrder MakeOrder(AdvancedOrderParameters parameters);
        void Clear();
    }
}
