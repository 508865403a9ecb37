/*
 * Command payloads for the trading bridge, each carrying the command id from the base class plus
 * the arguments of one operation: close all, close one order by volume, delete all, modify prices,
 * send a new order, or query an order. Values are set in the constructors and the private setters
 * are not used elsewhere. The OrderCommand extensions classify a command value as pending or
 * market and as long or short.
 */
using System;

#nullable enable
namespace SmartOrders.MT4
{
    public class BridgeCommandData
    {
        public int CommandId { get; private set; }

        public BridgeCommandData(int commandId)
        {
            this.CommandId = commandId;
        }
    }

    public class CloseAllData : BridgeCommandData
    {
        public string? Instrument { get; private set; }

        /// <summary>
        /// The first argument becomes CommandId. Instrument stays null when not supplied, and
        /// DeleteAllData handles its arguments the same way.
        /// </summary>
        public CloseAllData(int orderId, string? instrument = null) : base(orderId)
        {
            Instrument = instrument;
        }
    }

    public class CloseOrderData : BridgeCommandData
    {
        public int Order { get; private set; }
        public double Volume { get; private set; }

        public CloseOrderData(int commandId, int order, double volume) : base(commandId)
        {
            Order = order;
            Volume = volume;
        }
    }

    public class DeleteAllData : BridgeCommandData
    {
        public string? Instrument { get; private set; }

        public DeleteAllData(int orderId, string? instrument = null) : base(orderId)
        {
            Instrument = instrument;
        }
    }

    public class ModifyOrderData : BridgeCommandData
    {
        public int Order { get; private set; }
        public double OpenPrice { get; private set; }
        public double StopLoss { get; private set; }
        public double TakeProfit { get; private set; }

        /// <summary>
        /// Prices are stored as double, whereas OrderSendData holds its prices and volume as
        /// decimal, so moving values between the two needs an explicit cast.
        /// </summary>
        public ModifyOrderData(int commandId, int order, double openPrice, double stopLoss, double takeProfit) : base(commandId)
        {
            Order = order;
            OpenPrice = openPrice;
            TakeProfit = takeProfit;
            StopLoss = stopLoss;
        }
    }

    public class OrderSendData : BridgeCommandData
    {
        public string? InstrumentName { get; private set; }
        public OrderCommand Command { get; private set; }
        public decimal Volume { get; private set; }
        public decimal Price { get; private set; }
        public int Slippage { get; private set; }
        public decimal StopLoss { get; private set; }
        public decimal TakeProfit { get; private set; }
        public SlTpUnit SlTpUnit { get; private set; }
        public string? Comment { get; private set; }
        public int MagicNumber { get; private set; }
        public DateTime Expiration { get; private set; }

        /// <summary>
        /// Stores all eleven arguments unchecked. StopLoss and TakeProfit are kept alongside
        /// SlTpUnit, so their unit travels with the values.
        /// </summary>
        public OrderSendData(
            int commandId, 
            string? instrumentName, 
            OrderCommand cmd, 
            decimal volume, 
            decimal price, 
            int slippage,
            decimal stopLoss, 
            decimal takeProfit, 
            SlTpUnit slTpUnit, 
            string? comment, 
            int magicNumber, 
            DateTime expiration) : base(commandId)
        {
            InstrumentName = instrumentName;
            Command = cmd;
            Volume = volume;
            Price = price;
            Slippage = slippage;
            StopLoss = stopLoss;
            TakeProfit = takeProfit;
            SlTpUnit = slTpUnit;
            Comment = comment;
            MagicNumber = magicNumber;
            Expiration = expiration;
        }
    }

    public class QueryData : BridgeCommandData
    {
        public int OrderID { get; private set; }
        public int QueryType { get; private set; }

        /// <summary>
        /// The order argument is stored as OrderID, and QueryType is a plain integer passed through
        /// unchecked.
        /// </summary>
        public QueryData(int commandId, int order, int queryType) : base(commandId)
        {
            OrderID = order;
            QueryType = queryType;
        }
    }

    /// <summary>
    /// IsPending and IsMarket cover disjoint sets of values, as do IsLong and IsShort. For example,
    /// BuyStop is pending and long, while Sell is market and short. A value outside the six named
    /// ones returns false from all four.
    /// </summary>
    public static class OrderCommandExtensions
    {
        public static bool IsPending(this OrderCommand o)
        {
            return (o == OrderCommand.BuyLimit || o == OrderCommand.BuyStop || o == OrderCommand.SellLimit || o == OrderCommand.SellStop);
        }

        public static bool IsMarket(this OrderCommand o)
        {
            return (o == OrderCommand.Buy || o == OrderCommand.Sell);
        }

        public static bool IsLong(this OrderCommand o)
        {
            return (o == OrderCommand.Buy || o == OrderCommand.BuyLimit || o == OrderCommand.BuyStop);
        }

        public static bool IsShort(this OrderCommand o)
        {
            return (o == OrderCommand.Sell || o == OrderCommand.SellLimit || o == OrderCommand.SellStop);
        }
    }
}
