/*
 * Snapshot of one trading order with two ways to compare it. Equals matches most fields, while
 * Compare reports which fields differ as flags and sorts them into important changes (identity,
 * type, prices, SL/TP, costs, open time) and unimportant ones (close price, profit, pip profit).
 * The extension methods read those flags back. A separate comparer matches orders by Order number
 * alone, for sets or dictionaries where only identity matters.
 */
using System;
using System.Collections.Generic;

#nullable enable
namespace SmartOrders.MT4
{
    public class Meta4Order : IEquatable<Meta4Order>
    {
        private static IEqualityComparer<Meta4Order>? orderOnlyComparer;

        public string Symbol { get; private set; }
        public int Order { get; private set; }

        public OrderCommand Type { get; private set; }
        public decimal Lots { get; private set; }
        public decimal OpenPrice { get; private set; }
        public decimal StopLoss { get; private set; }
        public decimal TakeProfit { get; private set; }
        public decimal ClosePrice { get; private set; }
        public decimal Profit { get; private set; }
        public int PipProfit { get; private set; }
        public decimal Swap { get; private set; }
        public decimal Commission { get; private set; }
        public DateTime OpenTime { get; private set; }

        public Meta4Order(string symbol, int order, OrderCommand type, decimal lots, decimal openPrice, decimal stopLoss,
                          decimal takeProfit, decimal closePrice, decimal profit, int pipProfit, decimal commission,
                          decimal swap, DateTime openTime)
        {
            Order = order;
            Symbol = symbol;
            Type = type;
            Lots = lots;
            OpenPrice = openPrice;
            StopLoss = stopLoss;
            TakeProfit = takeProfit;
            ClosePrice = closePrice;
            Profit = profit;
            PipProfit = pipProfit;
            Commission = commission;
            Swap = swap;
            OpenTime = openTime;
        }

        /// <summary>
        /// The double overload converts every amount to decimal before delegating, so both forms
        /// compare by decimal value. The cast throws OverflowException for values outside decimal
        /// range, including NaN and infinities.
        /// </summary>
        public Meta4Order(string symbol, int order, OrderCommand type, double lots, double openPrice, double stopLoss,
                          double takeProfit, double closePrice, double profit, int pipProfit, double commission,
                          double swap, DateTime openTime)
            : this(symbol, order, type, (decimal)lots, (decimal)openPrice, (decimal)stopLoss, (decimal)takeProfit, (decimal)closePrice,
                   (decimal)profit, pipProfit, (decimal)commission, (decimal)swap, openTime) { }

        /// <summary>
        /// Returns false for null and for objects that are not a Meta4Order; otherwise it forwards
        /// to the typed Equals.
        /// </summary>
        public override bool Equals(object obj)
        {
            var o = obj as Meta4Order;
            if (o is null)
                return false;

            return Equals((Meta4Order)obj);
        }

        /// <summary>
        /// Compares twelve fields, and PipProfit is not among them. Two orders that differ only in
        /// pip profit are therefore equal here, yet Compare still reports ProfitChanged for them.
        /// </summary>
        public bool Equals(Meta4Order other)
        {
            return ((Symbol == other.Symbol) 
                && (Order == other.Order) 
                && (Type == other.Type) 
                && (Lots == other.Lots) 
                && (OpenPrice == other.OpenPrice) 
                && (StopLoss == other.StopLoss) 
                && (TakeProfit == other.TakeProfit) 
                && (ClosePrice == other.ClosePrice) 
                && (Profit == other.Profit) 
                && (OpenTime == other.OpenTime) 
                && (Commission == other.Commission) 
                && (Swap == other.Swap));
        }

        /// <summary>
        /// Builds a flag set starting from zero. A difference in order number, type, open price,
        /// SL, TP, commission, swap or open time sets its own flag plus ImportantChange, while a
        /// Symbol or Lots difference sets ImportantChange only. Example: if StopLoss moved and
        /// Profit also changed, the result is SLChanged | ImportantChange, and the profit change is
        /// not reported.
        /// </summary>
        public Meta4OrderCompareResults Compare(Meta4Order other)
        {
            Meta4OrderCompareResults result = 0;

            if (Symbol != other.Symbol || Lots != other.Lots)
            {
                result |= Meta4OrderCompareResults.ImportantChange;
            }

            if (Order != other.Order)
            {
                result |= Meta4OrderCompareResults.DifferentOrder;
                result |= Meta4OrderCompareResults.ImportantChange;
            }

            if (Type != other.Type)
            {
                result |= Meta4OrderCompareResults.TypeChanged;
                result |= Meta4OrderCompareResults.ImportantChange;
            }

            if (OpenPrice != other.OpenPrice)
            {
                result |= Meta4OrderCompareResults.OpenPriceChanged;
                result |= Meta4OrderCompareResults.ImportantChange;
            }

            if (StopLoss != other.StopLoss)
            {
                result |= Meta4OrderCompareResults.SLChanged;
                result |= Meta4OrderCompareResults.ImportantChange;
            }

            if (TakeProfit != other.TakeProfit)
            {
                result |= Meta4OrderCompareResults.TPChanged;
                result |= Meta4OrderCompareResults.ImportantChange;
            }

            if (Commission != other.Commission)
            {
                result |= Meta4OrderCompareResults.CommissionChanged;
                result |= Meta4OrderCompareResults.ImportantChange;
            }

            if (Swap != other.Swap)
            {
                result |= Meta4OrderCompareResults.SwapChanged;
                result |= Meta4OrderCompareResults.ImportantChange;
            }

            if (OpenTime != other.OpenTime)
            {
                result |= Meta4OrderCompareResults.OpenTimeChanged;
                result |= Meta4OrderCompareResults.ImportantChange;
            }

            // Profit-side fields are examined only when nothing important changed. Equal is set
            // only when no field that Compare checks differs, so Equal never appears together with
            // a change flag.
            if ((result & Meta4OrderCompareResults.ImportantChange) == 0)
            {
                if (ClosePrice != other.ClosePrice || Profit != other.Profit || PipProfit != other.PipProfit)
                {
                    result |= Meta4OrderCompareResults.ProfitChanged;
                    result |= Meta4OrderCompareResults.UnimportantChange;
                }
                else
                {
                    result |= Meta4OrderCompareResults.Equal;
                }
            }

            return result;
        }

        /// <summary>
        /// Mixes the order number with the command type shifted into higher bits. For example,
        /// Order 5 with a Type value of 2 gives 5 ^ 8192 = 8197. Orders that are equal under Equals
        /// share Order and Type, so they share a hash.
        /// </summary>
        public override int GetHashCode()
        {
            // Some cheasy but simple & fast hashcode generation
            return Order ^ ((int)Type << 12);
        }

        public override string ToString()
        {
            return $"#{Order} {Type} {Lots} {Symbol}. Open {OpenPrice}. SL {StopLoss}. TP {TakeProfit}. Comm {Commission}. Swap {Swap}.";
        }

        /// <summary>
        /// Creates the comparer on the first call and returns that same cached instance afterwards.
        /// </summary>
        public static IEqualityComparer<Meta4Order> CreateComparerByOrderOnly()
        {
            if (orderOnlyComparer == null)
                orderOnlyComparer = new OrderOnlyComparer();
            return orderOnlyComparer;
        }

        /// <summary>
        /// Both equality and hash use only Order, so orders with the same number count as one
        /// regardless of price or state changes.
        /// </summary>
        private class OrderOnlyComparer : IEqualityComparer<Meta4Order>
        {
            public bool Equals(Meta4Order x, Meta4Order y)
            {
                return (x.Order == y.Order);
            }

            public int GetHashCode(Meta4Order obj)
            {
                return obj.Order;
            }
        }
    }

    /// <summary>
    /// Each test masks one flag and checks that it is non-zero, so a result can be asked about each
    /// flag separately. For example, after a Lots change only HasImportantChange is true.
    /// </summary>
    public static class Meta4OrderCompareResultsExtensions
    {
        public static bool IsEqual(this Meta4OrderCompareResults r)
        {
            return ((r & Meta4OrderCompareResults.Equal) > 0);
        }

        public static bool HasImportantChange(this Meta4OrderCompareResults r)
        {
            return ((r & Meta4OrderCompareResults.ImportantChange) > 0);
        }

        public static bool HasUnimportantChange(this Meta4OrderCompareResults r)
        {
            return ((r & Meta4OrderCompareResults.UnimportantChange) > 0);
        }
    }
}
