/*
 * Keeps the latest open orders both per symbol and by order number, and tells registered sinks
 * what changed. Each UpdateOrders call sorts the symbol's incoming orders by order number and
 * merges them against the previous array for that symbol. The merge reports new, closed and
 * modified orders to the sinks for that symbol, and by default to the unkeyed sinks as well. After
 * the updates, UpdateFinished sends OrdersUpdated to the unkeyed sinks only. All reads and changes
 * happen under the mutex, and sink calls made without a synchronization context run while it is
 * held.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NLog;
using SmartOrders.MT4;

namespace SmartOrders.Domain;

/// <summary>
/// Dostarczyciel zleceń.
/// </summary>
public class OrdersProvider : KeyedManagerBase<string, IOrderSink>, IOrdersProvider
{
    private static Logger log = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Every stored array is sorted by order number, which the merge in FindDifferences relies on.
    /// </summary>
    private Dictionary<string, Meta4Order[]> ordersBySymbol;
    private Dictionary<int, Meta4Order> ordersById;

    #region constructors

    public OrdersProvider()
    {
        ordersBySymbol = new Dictionary<string, Meta4Order[]>();
        ordersById = new Dictionary<int, Meta4Order>();
    }

    #endregion

    #region public methods

    public void UpdateFinished()
    {
        lock (mutex)
        {
            OnOrdersUpdated();
        }
    }

    public void UpdateOrders(string symbol, Meta4Order[] orders)
    {
        if (symbol == null) throw new ArgumentNullException("symbol");
        if (orders == null) throw new ArgumentNullException("orders");

        lock (mutex)
        {
            CheckIfDisposed();

            // The caller's array is sorted in place and then stored as is, so the caller should
            // not reuse it.
            Array.Sort(orders, (l, r) => l.Order - r.Order);

            FindDifferences(symbol, orders);

            ordersBySymbol[symbol] = orders;
        }
    }

    /// <summary>
    /// Two-pointer merge of sorted arrays; example: old [1,2,4] and new [2,3,4] give 1 closed, 2
    /// compared, 3 new, and 4 compared, with a change raised only when Compare reports a
    /// difference.
    /// </summary>
    private void FindDifferences(string symbol, Meta4Order[] newOrders)
    {
        int i = 0, j = 0;

        Meta4Order[] oldOrders;
        if (!ordersBySymbol.TryGetValue(symbol, out oldOrders))
            oldOrders = new Meta4Order[0];

        while (true)
        {
            if (i >= oldOrders.Length && j >= newOrders.Length) break;

            if (i >= oldOrders.Length)
            {
                OnNewOrder(newOrders[j]);
                j++;
            }
            else if (j >= newOrders.Length)
            {
                OnClosedOrder(oldOrders[i]);
                i++;
            }
            else
            {
                var leftOrder = oldOrders[i];
                var rightOrder = newOrders[j];

                if (leftOrder.Order < rightOrder.Order)
                {
                    OnClosedOrder(leftOrder);
                    i++;
                }
                else if (leftOrder.Order > rightOrder.Order)
                {
                    OnNewOrder(rightOrder);
                    j++;
                }
                else
                {
                    var result = leftOrder.Compare(rightOrder);
                    if (!result.IsEqual())
                    {
                        OnModifyOrder(leftOrder, rightOrder, result.HasImportantChange());
                    }

                    i++;
                    j++;
                }
            }
        }
    }

    private void OnModifyOrder(Meta4Order oldOrder, Meta4Order newOrder, bool important)
    {
        // The stored entry is replaced by the new state before the sinks are told.
        ordersById[newOrder.Order] = newOrder;
        sinkHelper.CallAllSinksForKey(oldOrder.Symbol, s => s.OnModifyOrder(oldOrder, newOrder, important), "ModifyOrder");
    }

    private void OnNewOrder(Meta4Order order)
    {
        // Dictionary.Add throws if the order number is already known, for example under another
        // symbol.
        ordersById.Add(order.Order, order);
        sinkHelper.CallAllSinksForKey(order.Symbol, s => s.OnNewOrder(order), "NewOrder");
    }

    private void OnClosedOrder(Meta4Order order)
    {
        ordersById.Remove(order.Order);
        sinkHelper.CallAllSinksForKey(order.Symbol, s => s.OnClosedOrder(order), "CloseOrder");
    }

    private void OnOrdersUpdated()
    {
        // A null key makes SinkHelper call only the unkeyed sinks.
        sinkHelper.CallAllSinksForKey(null, s => s.OnOrdersUpdated(), "OrdersUpdated");
    }

    public IEnumerable<Meta4Order> GetOrders(string symbol)
    {
        if (symbol == null) throw new ArgumentNullException("symbol");

        lock (mutex)
        {
            if (!ordersBySymbol.ContainsKey(symbol))
            {
                log.Debug($"Could not find Orders for {symbol}");
                return new Meta4Order[0];
            }

            // A copy is returned, so callers never see later updates to the stored array.
            return ordersBySymbol[symbol].ToArray();
        }
    }

    public IEnumerable<Meta4Order> GetOrders()
    {
        lock (mutex)
        {
            return ordersById.Values.ToArray();
        }
    }

    public bool IsOrderOpened(int orderId)
    {
        // An id of 0 is rejected with an exception rather than returning false.
        if (orderId == 0) throw new ArgumentNullException("orderId");

        lock (mutex)
        {
            if (!ordersById.ContainsKey(orderId))
            {
                log.Debug($"Could not find Orders for {orderId}");
                return false;
            }
        }

        return true;
    }

    #endregion
}
