/*
 * Parameter keys for a price window: min is 1, max 2 and count 3.
 */
using SmartOrders;
using SmartOrders.MT4;
using NLog;
using SmartOrders.Enums;

namespace SmartOrders.MT4
{
    public enum SmartOrdersParams
    {
        WindowPriceMin = 1,
        WindowPriceMax,
        WindowCount
    }
}
