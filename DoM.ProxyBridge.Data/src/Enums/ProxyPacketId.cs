/*
 * Packet ids that each packet class passes to its base constructor; None is not used by any packet
 * class here.
 */
namespace DoM.ProxyBridge.Data.Enums
{
    public enum ProxyPacketId
    {
        None = -1,
        InstrumentRegistration = 1,
        InstrumentDeregistration = 2,
        PingProxy = 3,
        Authorization = 4,
        OrderBook = 1024,
        ConfirmationRegisterInstrument = 1025,
        ConfirmationDeregisterInstrument = 1026,
        PingProxyReply = 1027,
        AuthorizationResult = 1028
    }
}
