/*
 * Declares the order store: UpdateOrders feeds orders per symbol, UpdateFinished marks the end of
 * an update pass, and IOrderSink instances registered per symbol receive new, modified, closed and
 * updated callbacks.
 */
using System;
using System.Collections.Generic;

namespace SmartOrders
{
    public interface IOrderSink : ISink
    {
        void OnNewOrder(MT4.Meta4Order order);
        void OnModifyOrder(MT4.Meta4Order oldOrder, MT4.Meta4Order newOrder, bool important);
        void OnClosedOrder(MT4.Meta4Order order);
        void OnOrdersUpdated();
    }

    public interface IOrdersProvider : IManager<string, IOrderSink>, IDisposable
    {
        /// <summary>
        /// Takes the whole order array for one symbol at a time.
        /// </summary>
        void UpdateOrders(string symbol, MT4.Meta4Order[] orders);
        IEnumerable<MT4.Meta4Order> GetOrders();
        IEnumerable<MT4.Meta4Order> GetOrders(string symbol);

        bool IsOrderOpened(int orderId);

        void UpdateFinished();
    }
}
