/*
 * Declares configuration that loads advanced orders for an account number and demo flag, returns
 * them as a list, and saves a list back.
 */
using SmartOrders.Orders;
using System.Collections.Generic;

namespace SmartOrders
{
    public interface IAdvancedOrdersConfig : IConfig
    {
        void LoadOrders(int accountNumber, bool isDemo);
        List<AdvancedOrder> GetOrders();
        void SaveOrders(List<AdvancedOrder> ao);
    }
}
