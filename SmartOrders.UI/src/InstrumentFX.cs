/*
 * Prices FX pairs. Contract value uses a fixed 100 000 units per lot, except for names starting
 * with XAG or XAU, which use the ask price instead. Commission is twice value × rate, with a floor
 * of 1.
 */
using NLog;
using SmartOrders.Config;
using SmartOrders.MT4;


namespace SmartOrders.UI
{ /// <summary>
  /// Derived class for FX pairs
  /// </summary>
    class InstrumentFX : InstrumentBase
    {
        public InstrumentFX(decimal bid, decimal ask, InstrumentSettings settings, IQuoteAggregator quoteAggregator, decimal commissionRate)
            : base(bid, ask, settings, quoteAggregator)
        {
            CommissionRate = commissionRate;
        }

        /// <summary>
        /// Taken from the first three characters of the instrument name, which is all the XAG/XAU
        /// check reads.
        /// </summary>
        private string QuoteCurrency => Settings.Name.Substring(0, 3);

        public override decimal ContractValue()
        {
            if (QuoteCurrency == "XAG" || QuoteCurrency == "XAU")
                return Ask * (decimal)Settings.Multiplier * BaseToPLN() * ContractSize;
            // With multiplier 1, PLN rate 4.0 and ContractSize 0.1, the value is 100 000 × 4.0 ×
            // 0.1 = 40 000.
            return 100_000 * (decimal)Settings.Multiplier * BaseToPLN() * ContractSize;

        }

        public override decimal Commission() => System.Math.Max(2 * ContractValue() * CommissionRate, 1);
    }
}
