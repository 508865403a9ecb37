/*
 * Declares small shared contracts: sink-registering managers, deep cloning, timed and
 * capital-triggered execution, order-change callbacks and saved window state. IManager<T>
 * registers sinks directly, while IManager<K,T> registers them under a key or for all keys. Both
 * take a useSynchronizationContext flag at registration.
 */
using System;
using SmartOrders.CommandResults;
using SmartOrders.Config;
using SmartOrders.MT4;
using System.Windows.Threading;
using DoM.ProxyBridge.Data;
using SmartOrders.Orders;
using SmartOrders.Messages;
using SmartOrders.Data;
using SmartOrders.Enums;
using System.Windows;
using DoM.ProxyBridge.Data.Enums;
using System.Net.Http;

namespace SmartOrders
{
    public interface IManager<T>
    {
        void Register(T sink, bool useSynchronizationContext);
        void Unregister(T sink);
    }

    public interface IManager<K, T>
    {
        void Register(K key, T sink, bool useSynchronizationContext);
        void RegisterAll(T sink, bool useSynchronizationContext);
        void Unregister(K key, T sink);
        void UnregisterAll(T sink);
    }

    public interface IDeepCloneable
    {
        object DeepClone();
    }

    public interface IDeepCloneable<T> : IDeepCloneable
    {
        /// <summary>
        /// new hides the object-returning DeepClone, so typed callers get T while the base
        /// interface still offers the object version.
        /// </summary>
        new T DeepClone();
    }

    public interface ITimeExecutor
    {
        void Execute(DateTime executionTime);
    }

    public interface ICapitalExecutor
    {
        void ExecuteOnCapital();
    }

    /// <summary>
    /// Shares the signature of IOrderSink.OnModifyOrder.
    /// </summary>
    public interface IModifiedOrderSensitive
    {
        void OnModifyOrder(Meta4Order oldOrder, Meta4Order newOrder, bool important);
    }

    public interface INewOrdersSensitive
    {
        void OnNewOrder(Meta4Order order);
    }

    public interface IClosedOrderSensitive
    {
        void OnClosedOrder(Meta4Order order);
    }

    public interface IWindowState
    {
        bool IsPinWindow { get; set; }
        Point Point { get; set; }
        InstrumentState InstrumentState { get; set; }
    }
}
