/*
 * Immutable snapshot of one instrument's trading parameters, from price precision and lot size to
 * day range, tick value, swaps, margin and minimum lots. All values come in through the
 * constructor and only TimeStamp is produced here, so a holder can tell how old the snapshot is
 * and replace it with a fresh instance instead of editing it.
 */
using System;

namespace SmartOrders
{
    public class InstrumentInfo
    {
        public string InstrumentName { get; private set; }

        public decimal Point { get; private set; }

        public int Digits { get; private set; }

        public decimal LotSize { get; private set; }

        public decimal LowDayPrice { get; private set; }

        public decimal HighDayPrice { get; private set; }

        public decimal TickValue { get; private set; }

        public DateTime TimeStamp { get; private set; }

        public decimal SwapLong { get; private set; }

        public decimal SwapShort { get; private set; }

        public decimal MarginRequired { get; private set; }

        public decimal MinLots { get; private set; }

        public InstrumentInfo(string instrumentName, decimal point, int digits, decimal lotSize, decimal lowDayPrice, decimal highDayPrice, decimal tickValue, decimal swapLong, decimal swapShort, decimal margin, decimal minLots)
        {
            InstrumentName = instrumentName;
            Point = point;
            Digits = digits;
            LotSize = lotSize;
            LowDayPrice = lowDayPrice;
            HighDayPrice = highDayPrice;
            TickValue = tickValue;
            // Local time of construction, not a time supplied by the data source.
            TimeStamp = DateTime.Now;
            SwapLong = swapLong;
            SwapShort = swapShort;
            MarginRequired = margin;
            MinLots = minLots;
        }

        /// <summary>
        /// Swaps, tick value, lot size and margin values are left out of the text.
        /// </summary>
        public override string ToString()
        {
            return string.Format("Instrument {0}. Point: {1}. Digits: {2}. L/H: {3}/{4}", InstrumentName, Point, Digits, LowDayPrice, HighDayPrice);
        }
    }
}
