/*
 * Declares a store of bid/ask quotes keyed by instrument name, fed by UpdateQuotes and read with
 * TryGetQuote.
 */
using System.Collections.Generic;

namespace SmartOrders
{
    public interface IQuoteAggregator
    {
        void Initialize();
        void UpdateQuotes(string instrumentName, decimal bid, decimal ask);
        List<string> GetInstruments();
        Quote TryGetQuote(string instrumentName);
    }
}
