/*
 * Base class for instrument pricing. It holds the current bid and ask and derives margin from
 * ContractValue, which subclasses compute with BaseToPLN. The constructor checks which instruments
 * the quote aggregator knows and chooses how the base currency is priced in PLN, either directly
 * or through USD. It also records every instrument that rate depends on. SensitiveTo tells callers
 * whether a quote for a given instrument affects this one, and Update replaces bid and ask.
 */
using System.Collections.Generic;
using NLog;
using SmartOrders.Config;
using SmartOrders.MT4;


namespace SmartOrders.UI
{
    /// <summary>
    /// Gets instrument value, bids, asks.
    /// Calculates:
    /// - commission for this instrument by the volume,
    /// - contract value considering base and quote currencies,
    /// - margin.
    /// </summary>
    internal abstract class InstrumentBase
    {
        /// <summary>
        /// Null when none of the routes in the constructor matched; BaseToPLN then returns 0.
        /// </summary>
        private CrossType? crossType;
        /// <summary>
        /// Holds this instrument's own name plus the instruments used for its PLN conversion.
        /// </summary>
        private HashSet<string> keyInstruments;
        private static NLog.Logger log = LogManager.GetCurrentClassLogger();
        protected readonly IQuoteAggregator quoteAggregator;

        public decimal Bid { get; private set; }
        public decimal Ask { get; private set; }
        /// <summary>
        /// With bid 4.00 and ask 4.02, Mid is 4.01.
        /// </summary>
        public decimal Mid => (Ask + Bid) / new decimal(2);
        public decimal CommissionRate { get; set; }
        public decimal ContractSize { get; set; }
        public InstrumentSettings Settings { get; private set; }
        public string Name { get; set; }
        protected string BaseCurrency { get; set; }

        public InstrumentBase(decimal bid, decimal ask, InstrumentSettings instrumentSettings, IQuoteAggregator quoteAggregator)
        {
            Bid = bid;
            Ask = ask;
            Settings = instrumentSettings;
            Name = instrumentSettings.Name;
            BaseCurrency = instrumentSettings.BaseCurrency;
            keyInstruments = new HashSet<string>() { Name };
            this.quoteAggregator = quoteAggregator;

            // The checks run in order, so a direct base+PLN instrument takes priority over the USD
            // routes. For example, with BaseCurrency "EUR", instruments EURUSD and USDPLN present
            // and no EURPLN, the type is XXXUSD and both pairs become key instruments.
            HashSet<string> instruments = new HashSet<string>(quoteAggregator.GetInstruments());
            if (instruments.Contains(BaseCurrency + "PLN"))
            {
                // A pair named exactly base+PLN is XXXPLN; any other instrument with that base
                // priced through the same pair is XXXYYY.
                if (Name == BaseCurrency + "PLN")
                        crossType = CrossType.XXXPLN;
                else
                    crossType = CrossType.XXXYYY;
                keyInstruments.Add(BaseCurrency + "PLN");
            }
            else if (instruments.Contains("USDPLN") && instruments.Contains(BaseCurrency + "USD"))
            {
                crossType = CrossType.XXXUSD;
                keyInstruments.Add("USDPLN");
                keyInstruments.Add(BaseCurrency + "USD");
            }
            else if (instruments.Contains("USDPLN") && instruments.Contains("USD" + BaseCurrency))
            {
                crossType = CrossType.USDXXX;
                keyInstruments.Add("USDPLN");
                keyInstruments.Add("USD" + BaseCurrency);
            }
            string message = "Instrument has been created, with following key instruments: ";
            foreach (string str in keyInstruments)
            {
                message += str + " ";
            }
            log.Debug(message);
            log.Debug("Cross Type: " + crossType.ToString());



        }

        public void Update(decimal bid, decimal ask)
        {
            Bid = bid;
            Ask = ask;
        }

        public bool SensitiveTo(string instrumentName)
        {
            return keyInstruments.Contains(instrumentName);
        }

        /// <summary>
        /// Deposit acts as a factor on contract value: a value of 10 000 with Deposit 0.05 requires
        /// 500.
        /// </summary>
        public decimal MarginRequired() => this.ContractValue() * this.Settings.Deposit;

        public abstract decimal ContractValue();

        public abstract decimal Commission();

        /// <summary>
        /// Reads quotes at call time instead of using Bid and Ask. XXXPLN uses the ask of the
        /// base+PLN instrument, which is this instrument itself; the other routes use mid prices.
        /// For example, with USDXXX, USDPLN mid 4.0 and USDJPY mid 150, the result is 4.0 / 150 ≈
        /// 0.0267.
        /// </summary>
        protected decimal BaseToPLN()
        {           
            Quote usdPLNQuote = quoteAggregator.TryGetQuote("USDPLN");
            Quote baseToPLNQuote = quoteAggregator.TryGetQuote(BaseCurrency + "PLN");

            switch (crossType)
            {
                case CrossType.XXXPLN:
                    return baseToPLNQuote.Ask;
                case CrossType.XXXYYY:
                    return baseToPLNQuote.Mid;
                case CrossType.XXXUSD:
                    Quote baseToUSDQuote = quoteAggregator.TryGetQuote(BaseCurrency + "USD");
                    return baseToUSDQuote.Mid * usdPLNQuote.Mid;
                case CrossType.USDXXX:
                    Quote usdToBaseQuote = quoteAggregator.TryGetQuote("USD" + BaseCurrency);
                    return usdPLNQuote.Mid / usdToBaseQuote.Mid;
            }
            return 0.0M;
        }
    }
}
