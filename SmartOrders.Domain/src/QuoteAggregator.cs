using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using DoM.ProxyBridge.Data;
using NLog;
using SmartOrders.Domain;



namespace SmartOrders.Domain
{
    public class QuoteAggregator : IQuoteAggregator, IInstrumentSink
    {
        private Dictionary<string, Quote> quoteByName;

        /// <summary>
        /// The static Mutex is used only as a lock object by every instance; it is never acquired
        /// as an OS mutex.
        /// </summary>
        private static Mutex mutex = new Mutex();
        
        private readonly IInstrumentInfoProvider instrumentProvider;
        
        /// <summary>
        /// Konstruktor obiektu QAg
        /// </summary>
        /// <param name="instrumentProvider"></param>
        public QuoteAggregator(IInstrumentInfoProvider instrumentProvider)
        {
            quoteByName = new Dictionary<string, Quote>();
            this.instrumentProvider = instrumentProvider;
        }


        public void Initialize()
        {
            // Subscribes to all instruments; prices then arrive through OnPriceChanged.
            instrumentProvider.RegisterAll(this, true);

        }
        
        /// <summary>
        /// Pobiera kurs utrzymywany przez bufor dla wskazanego instrumentu.
        /// </summary>
        /// <param name="instrumentName"></param>
        /// <returns></returns>
        public Quote TryGetQuote(string instrumentName)
        {
            if (instrumentName == null) throw new ArgumentNullException("instrumentName");
            if (instrumentName == string.Empty) throw new ArgumentException("InstrumentName can't be empty", "instrumentName");

            lock (mutex)
            {
                Quote quote = null;
                if (!quoteByName.TryGetValue(instrumentName, out quote))
                    return null;
                // The stored Quote itself is returned and UpdateQuotes changes it in place, so a
                // caller's quote keeps changing after the lock is released.
                return quote;
            }
        }
        
        /// <summary>
        /// Aktualizuje informację na temat kursów walut w aplikacji.
        /// Informacje aktualizowane sa na podstawie otrzymanych danych z systemu MT.
        /// Gdy nie ma danej waluty w systemie aplikacji dodaje ja do buffora.
        /// </summary>
        /// <param name="instrumentName">Nazwa waluty.</param>
        /// <param name="bid">Cena.</param>
        /// <param name="ask">Cena zakupu.</param>
        public void UpdateQuotes(string instrumentName, decimal bid, decimal ask)
        {
            if (instrumentName == null) throw new ArgumentNullException("instrumentName");
            if (instrumentName == string.Empty) throw new ArgumentException("InstrumentName can't be empty", "instrumentName");

            lock (mutex)
            {
                // The first price for a name creates the entry; later prices update that same
                // object only when bid or ask differs.
                if (!quoteByName.ContainsKey(instrumentName))
                {
                    quoteByName.Add(instrumentName, new Quote(bid, ask));
                }
                else
                {
                    //gdy zmienila sie wart.		
                    if (quoteByName[instrumentName].Ask != ask || quoteByName[instrumentName].Bid != bid)
                    {
                        quoteByName[instrumentName].Update(bid, ask);
                    }
                }
            }
        }

        /// <summary>
        /// Metoda odpowiedzialna za pobranie utrzymywanych w obiekcie instrumentów.
        /// </summary>
        /// <returns></returns>
        public List<string> GetInstruments()
        {
            lock (mutex)
            {
                return quoteByName.Keys.ToList();
            }
        }

        /// <summary>
        /// Implementacja interfjesu.
        /// </summary>
        /// <param name="instrumentName"></param>
        /// <param name="bid"></param>
        /// <param name="ask"></param>
        /// <param name="spread"></param>
        /// <param name="marginRequired"></param>
        public void OnPriceChanged(string instrumentName, decimal bid, decimal ask, decimal spread, decimal marginRequired)
        {
            UpdateQuotes(instrumentName, bid, ask);
        }

        /// <summary>
        /// Implementacja interfjesu.
        /// </summary>
        /// <param name="info"></param>
        public void OnInfoChanged(InstrumentInfo info)
        {
        }

        /// <summary>
        /// Implementacja interfejsu
        /// </summary>
        /// <param name="totalPosition"></param>
        /// <param name="totalPL"></param>
        /// <param name="totalPLWithCommission"></param>
        /// <param name="totalPipsPL"></param>
        /// <param name="totalPipsPLWithCommission"></param>
        /// <param name="totalAverage"></param>
        /// <param name="balance"></param>
        public void OnAggregationChanged(decimal totalPosition, decimal totalPL, decimal totalPLWithCommission, decimal totalPipsPL, decimal totalPipsPLWithCommission, decimal totalAverage, decimal balance)
        {
        }

        public void OnDepthOfMarketChanged(OrderBookPacket orderBook) { }
        public void OnSubcribedDoMInstrument() { }
        public void OnUnsuscribedDoMInstrument(bool connectionFailed) {
        }
    }
}
