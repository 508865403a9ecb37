/*
 * Declares the manager that keeps the advanced orders. It both observes and publishes Message
 * values and hands each AdvancedOrderType to a helper registered through RegisterHelper. It raises
 * Reload and ActiveOrdersChanged, the latter with an int argument, and exposes ActiveOrdersCount,
 * the registered order types and a CapitalHelper.
 */
using SmartOrders.Config;
using SmartOrders.Enums;
using SmartOrders.Messages;
using SmartOrders.Orders;
using System;
using System.Collections.Generic;

namespace SmartOrders
{
    public interface IAdvancedOrdersManager : IObservable<Message>, IObserver<Message>
    {
        event Action Reload;
        event Action<int> ActiveOrdersChanged;
        int ActiveOrdersCount { get; }
        void Initialize();

        void LoadOrders(int accountNumber, bool isDemo);
        void SetOrders(List<AdvancedOrder> advancedOrders);
        
        void ActivateOrder(AdvancedOrder advancedOrder);
        void PauseOrder(AdvancedOrder advancedOrder);
        
        void RegisterHelper(AdvancedOrderType aot, IAdvancedOrdersHelper aoh);

        List<AdvancedOrder> GetOrders();
        AdvancedOrder GetOrder(long id);
        AdvancedOrder TryGetOrder(long id);
        /// <summary>
        /// The caller supplies both a creation function and an update action, so the manager
        /// decides which of them runs for the given id.
        /// </summary>
        AdvancedOrder GetOrCreateOrder(long id, Func<AdvancedOrder> orderCreateFunc, Action<AdvancedOrder> updateOrder);
        AdvancedOrder MakeOrder(AdvancedOrderParameters parameters);
        CapitalHelper Capital { get; }

        IEnumerable<AdvancedOrderType> AdvancedOrderTypes { get; }
    }
}
