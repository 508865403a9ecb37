/*
 * Prices equity instruments with the same contract value formula as CFDs. Commission is doubled
 * and has a floor: a minimum of 12 converted through the group's currency pair, or 1 for groups
 * outside the three listed.
 */
using NLog;
using SmartOrders.Config;
using SmartOrders.MT4;

namespace SmartOrders.UI
{
    /// <summary>
    ///Derived class for equities from MF group, CBOT
    /// </summary>
    class InstrumentEquity : InstrumentBase
    {
        public int BaseQuantity { get; private set; }
        public InstrumentGroup Group { get; private set; }

        public InstrumentEquity(decimal bid, decimal ask, InstrumentSettings settings, IQuoteAggregator quoteAggregator, decimal commissionRate, int quantity, InstrumentGroup group)
            : base(bid, ask, settings, quoteAggregator)
        {
            BaseQuantity = quantity;
            CommissionRate = commissionRate;
            Group = group;
            
        }

        public override decimal ContractValue()
        {
            return Ask * (decimal)Settings.Multiplier * BaseToPLN() * ContractSize;           
        }

        /// <summary>
        /// Both terms are doubled, so the result is 2 × max(value × rate, minimum). For value 10
        /// 000, rate 0.0029 and EquitiesUS with USDPLN mid 4.0: max(58, 96) = 96.
        /// </summary>
        public override decimal Commission() => System.Math.Max(2 * ContractValue() * CommissionRate, 2 * GetMinimumCommission(12));

        /// <summary>
        /// Multiplies the given amount by the mid rate of the group's pair; any other group returns
        /// 1 regardless of the amount.
        /// </summary>
        private decimal GetMinimumCommission(decimal commissionInPln)
        {
            switch (this.Group)
            {
                case InstrumentGroup.EquitiesDE: return quoteAggregator.TryGetQuote("EURPLN").Mid * commissionInPln;
                case InstrumentGroup.EquitiesUK: return quoteAggregator.TryGetQuote("GBPPLN").Mid * commissionInPln;
                case InstrumentGroup.EquitiesUS: return quoteAggregator.TryGetQuote("USDPLN").Mid * commissionInPln;
                default: return 1;
            }
        }
    }
}
