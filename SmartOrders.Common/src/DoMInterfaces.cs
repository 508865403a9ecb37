/*
 * Declares subscribing and unsubscribing instruments for depth-of-market data; SubscribeInstrument
 * reports its outcome as a RegisterInstrumentResult, and IDoMManager adds Connect.
 */
using SmartOrders.Config;

namespace SmartOrders
{
    public interface ISubscriber
    {
        DoM.ProxyBridge.Data.Enums.RegisterInstrumentResult SubscribeInstrument(string instrumentName);
        void UnsubscribeInstrument(string instrumentName);
        bool IsInstrumentSubscribed(string instrumentName);
    }

    public interface IDoMManager : ISubscriber
    {
        void Connect();
    }
}
