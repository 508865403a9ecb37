/*
 * Holds main-window trading values as plain auto-properties and fills them with fixed numbers only
 * when the base ViewModel reports design mode. The Formatted properties have no backing fields:
 * they turn four decimal values and SlTpUnit into text on each read. Outside design mode every
 * value keeps its default (zero, null or the first enum value).
 */
namespace SmartOrders.UI.ViewModels.Mocks
{
    public class MockMainMdiViewModel : ViewModel
    {
        /// <summary>
        /// Assigning these auto-properties raises no change notification, and neither do the
        /// Formatted properties derived from them.
        /// </summary>
        public decimal DayLowPrice { get; set; }
        public decimal DayHighPrice { get; set; }
        public int PriceSpread { get; set; }
        public decimal BidPrice { get; set; }
        public decimal AskPrice { get; set; }
        public string InstrumentName { get; set; }
        public decimal TotalPL { get; set; }
        public decimal TotalPosition { get; set; }
        public decimal TotalAverage { get; set; }
        public decimal BidStopPrice { get; set; }
        public decimal OfferStopPrice { get; set; }
        public decimal Size { get; set; }
        public int PipPosition { get; set; }
        public SlTpUnit SlTpUnit { get; set; }
        /// <summary>
        /// Computed on each read; F5 always gives five decimals, e.g. BidPrice 1.346M becomes
        /// "1.34600", while F2 gives two, e.g. TotalPL 453.45M becomes "453.45"; the current
        /// culture supplies the decimal separator.
        /// </summary>
        public string FormattedSlTpUnit
        {
            get
            {
                return SlTpUnit.GetDescription();
            }
        }
        public string FormattedTotalAverage
        {
            get
            {
                return TotalAverage.ToString("F5");
            }
        }
        public string FormattedBidPrice
        {
            get
            {
                return BidPrice.ToString("F5");
            }
        }
        public string FormattedAskPrice
        {
            get
            {
                return AskPrice.ToString("F5");
            } 
        }
         public string FormattedTotalPL
        {
            get
            {
                return TotalPL.ToString("F2");
            }
        }
        public int? TakeProfit { get; set; }
        public int? StopLoss { get; set; }

        public MockMainMdiViewModel()
        {
            // PriceSpread is assigned 13 directly; nothing here derives it from BidPrice and
            // AskPrice.
            if (IsInDesignMode)
            {
                PipPosition     = -4;
                DayLowPrice     = 1.34564M;
                DayHighPrice    = 1.35245M;
                PriceSpread     = 13;
                BidPrice        = 1.34600M;
                AskPrice        = 1.34613M;
                InstrumentName  = "EURUSD";
                TotalPL         = 453.45M;
                TotalPosition   = 3.4M;
                TotalAverage    = 1.34535M;
                BidStopPrice    = 0.00000M;
                OfferStopPrice  = 1.34623M;
                Size            = 10;
                SlTpUnit        = SlTpUnit.Absolute;
                // TakeProfit stays null while StopLoss holds 1, so both the empty and the set
                // nullable states are present.
                TakeProfit      = null;
                StopLoss        = 1;
            }
        }
    }
}
