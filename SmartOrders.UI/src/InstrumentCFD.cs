/*
 * Prices CFD instruments. Contract value is ask × multiplier × the base currency's PLN rate ×
 * ContractSize. Commission is the fixed minimum for sizes below MinCommissionMaxVolume, and
 * otherwise a rate applied to that value.
 */
using SmartOrders.Config;
using SmartOrders.MT4;


namespace SmartOrders.UI
{
    /// <summary>
    /// Derived class for CFD instruments and their extensions
    /// </summary>
    class InstrumentCFD : InstrumentBase
    {
        public InstrumentCFD(decimal bid, decimal ask, InstrumentSettings instrumentSettings, IQuoteAggregator quoteAggregator)
        : base(bid, ask, instrumentSettings, quoteAggregator)
        {
            // Stays zero until a caller sets CommissionRate, so by default the rate-based branch
            // of Commission gives 0.
            CommissionRate = 0.0M;
        }

        public override decimal ContractValue()
        {
            return Ask * (decimal)Settings.Multiplier * BaseToPLN() * ContractSize;
        }

        public override decimal Commission()
        {
            if (ContractSize < Settings.MinCommissionMaxVolume)
            {
                return Settings.MinCommission;
            }
            return ContractValue() * CommissionRate; 
        }
    }
}
