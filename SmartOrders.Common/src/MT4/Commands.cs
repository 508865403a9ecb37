/*
 * Order command codes 0 to 5, each with a short and a long text label, plus a separate two-valued
 * pending-order kind.
 */
using System.ComponentModel;
using System.Xml.Serialization;
using SmartOrders.Orders;

namespace SmartOrders.MT4
{
    public enum OrderCommand
    {
        [LongDescription("Buy"), Description("B")] Buy = 0,
        [LongDescription("Sell"), Description("S")] Sell = 1,
        [LongDescription("Buy Limit"), Description("BL")] BuyLimit = 2,
        [LongDescription("Sell Limit"), Description("SL")] SellLimit = 3,
        [LongDescription("Buy Stop"), Description("BS")] BuyStop = 4,
        [LongDescription("Sell Stop"), Description("SS")] SellStop = 5
    }

    /// <summary>
    /// Limit and Stop have the same values here as in PendingType, but the two enums are distinct
    /// types.
    /// </summary>
    public enum PendingOrderType
    {
        Limit = 0,
        Stop = 1
    }
}
