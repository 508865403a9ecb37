using SmartOrders.MT4;
using SmartOrders.UI.Model;
using CommunityToolkit.Mvvm.Messaging;

namespace SmartOrders.UI.ViewModels.Mocks
{
    public class MockMainPinViewModel : ViewModel
    {
        public MockMainPinViewModel()
        {
            if(base.IsInDesignMode)
            {
                PipPosition = -2;
                DayLowPrice = 1.34564m;
                DayHighPrice = 1.35245m;
                PriceSpread = 13;
                // The Formatted getters show bid and ask with three decimals, so these samples
                // appear as 8888.888 and 9999.999.
                BidPrice = 8888.888m;
                AskPrice = 9999.999m;
                InstrumentName = "EURUSD";
                TotalPL = 453.45m;
                TotalPosition = 3.4m;
                TotalAverage = 1.34535m;
                // BidStopPrice is 0 and StopLoss is null, while OfferStopPrice and TakeProfit hold
                // values, so the sample contains both empty and filled stop fields.
                BidStopPrice = 0;
                OfferStopPrice = 1.34623m;
                Size = 1;
                SlTpUnit = SlTpUnit.Pips;
                TakeProfit = 4;
                StopLoss = null;
            }
        }

        public decimal DayLowPrice
        {
            get;
            set;
        }

        public decimal DayHighPrice
        {
            get;
            set;
        }

        public int PriceSpread
        {
            get;
            set;
        }

        public decimal BidPrice
        {
            get;
            set;
        }

        public decimal AskPrice
        {
            get;
            set;
        }

        public string InstrumentName
        {
            get;
            set;
        }

        public decimal TotalPL
        {
            get;
            set;
        }

        public decimal TotalPosition
        {
            get;
            set;
        }

        public decimal TotalAverage
        {
            get;
            set;
        }

        public decimal BidStopPrice
        {
            get;
            set;
        }

        public decimal OfferStopPrice
        {
            get;
            set;
        }

        public decimal Size
        {
            get;
            set;
        }

        public int PipPosition
        {
            get;
            set;
        }

        public SlTpUnit SlTpUnit
        {
            get;
            set;
        }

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
                // F5 rounds to five decimals in the current culture. The sample 1.34535 shows
                // unchanged, and 1.345356 would show as 1.34536.
                return TotalAverage.ToString("F5");
            }
        }

        public string FormattedBidPrice
        {
            get
            {
                return BidPrice.ToString("F3");
            }
        }

        public string FormattedAskPrice
        {
            get
            {
                return AskPrice.ToString("F3");
            }
        }

        public string FormattedTotalPL
        {
            get
            {
                // F2 keeps two decimals, so the sample 453.45 shows as 453.45 with the current
                // culture's decimal separator.
                return TotalPL.ToString("F2");
            }
        }
        /// <summary>
        /// Nullable, so an unset take profit or stop loss can be told apart from zero.
        /// </summary>
        public int? TakeProfit
        {
            get;
            set;
        }
        public int? StopLoss
        {
            get;
            set;
        }
    }
}
