/*
 * Mutable property bag for one instrument's panel: live prices, position totals, stop prices,
 * order size and stop-loss/take-profit settings, plus view flags. No property checks or derives
 * another, so keeping values such as PriceSpread consistent with BidPrice and AskPrice is up to
 * the caller.
 */
using SmartOrders.MT4;

namespace SmartOrders
{
    public class InstrumentState
    {
        public decimal BidPrice { get; set; }

        public decimal AskPrice { get; set; }

        public decimal PriceSpread { get; set; }

        public decimal DayLowPrice { get; set; }

        public decimal DayHighPrice { get; set; }

        public decimal TotalPL { get; set; }

        public decimal TotalPosition { get; set; }

        public decimal TotalAverage { get; set; }

        public decimal BidStopPrice { get; set; }

        public decimal OfferStopPrice { get; set; }

        public decimal Size { get; set; }

        public bool IsStopLossChecked { get; set; }

        public bool IsTakeProfitChecked { get; set; }

        /// <summary>
        /// Null stands for no value, kept apart from the IsStopLossChecked flag.
        /// </summary>
        public int? StopLoss { get; set; }

        public int? TakeProfit { get; set; }

        public string InstrumentName { get; set; }

        public bool DoMIsExpanded { get; set; }

        public bool DoMIsTurnedOn { get; set; }

        public bool ViewExpanded { get; set; }

        /// <summary>
        /// Reference to the static parameters, whose TimeStamp shows when they were captured.
        /// </summary>
        public InstrumentInfo InstrumentInfo { get; set; }

        public PendingOrderType PendingType { get; set; }

        public bool ShowCalculator { get; set; }
    }
}
