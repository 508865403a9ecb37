/*
 * Declares the flow of instrument data. Producers call UpdateInfo, UpdatePrice, UpdateAggregation,
 * UpdateHeartbeat, UpdateDepthOfMarket and the DoM subscription methods. IInstrumentSink
 * instances, registered per instrument name or for all instruments, receive matching callbacks.
 * The callbacks mirror the update parameters, except that info arrives as an InstrumentInfo object
 * and the aggregation, DoM and subscription callbacks drop the instrument name.
 */
using SmartOrders.CommandResults;
using SmartOrders.MT4;
using System;
using System.Collections.Generic;

namespace SmartOrders
{
    public interface IInstrumentSink : ISink
    {
        /// <summary>
        /// Carries the instrument name, unlike OnAggregationChanged and OnDepthOfMarketChanged,
        /// which a sink must relate to its own registration key.
        /// </summary>
        void OnPriceChanged(string instrumentName, decimal bid, decimal ask, decimal spread, decimal marginRequired);
        void OnInfoChanged(InstrumentInfo info);
        void OnAggregationChanged(decimal totalPosition, decimal totalPL, decimal totalPLWithCommission, decimal totalPipsPL, decimal totalPipsPLWithCommission, decimal totalAverage, decimal balance);
        void OnDepthOfMarketChanged(DoM.ProxyBridge.Data.OrderBookPacket orderBook);
        void OnSubcribedDoMInstrument();
        void OnUnsuscribedDoMInstrument(bool connectionFailed);
    }

    public interface IInstrumentInfoProvider : IManager<string, IInstrumentSink>, IDisposable
    {
        InstrumentInfo TryGetInstrumentInfo(string instrumentName);
        List<string> TryGetInstrumentNames();

        bool IsExpertsEnabled { get; }

        void ResendInstrumentInfo(string instrumentName);
        void UpdateInfo(string instrument, int digits, decimal point, decimal lotSize, decimal lowDayPrice, decimal highDayPrice, decimal tickValue, decimal swapLong, decimal swapShort, decimal margin, decimal minLots);
        void UpdatePrice(string instrument, decimal bidPrice, decimal askPrice, decimal spread, decimal marginRequired);
        void UpdateAggregation(string instrument, decimal totalPosition, decimal totalPL, decimal totalPLWithCommissionm, decimal totalPipsPL, decimal totalPipsPLWithCommission, decimal totalAverage, decimal balance);
        /// <summary>
        /// The heartbeat passes an int, while IsExpertsEnabled exposes a bool.
        /// </summary>
        void UpdateHeartbeat(int expertsOn);
        void UpdateDepthOfMarket(string instrument, DoM.ProxyBridge.Data.OrderBookPacket orderBook);
        
        void SubscribedDoMInstrument(string instrument);
        void UnsubsribedDoMInstrument(string instrument, bool connectionFailed);
        /// <summary>
        /// domSize sets the requested depth of the returned data.
        /// </summary>
        DoMData TryGetDoMData(string instrumentName, int domSize);
    }
}
