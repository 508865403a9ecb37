/*
 * Outcome codes carried by ConfirmationDeregInstrPacket and written as 32-bit integers.
 */
namespace DoM.ProxyBridge.Data.Enums
{
    public enum DeregisterInstrumentResult
    {
        Success = 0,
        InstrumentNotRegistered = 1
    }
}
