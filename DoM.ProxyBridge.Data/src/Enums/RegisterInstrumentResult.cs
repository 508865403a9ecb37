/*
 * Outcome codes for ConfirmationRegInstrPacket, where negative values are failures, zero is
 * success and one means already registered.
 */
namespace DoM.ProxyBridge.Data.Enums
{
    public enum RegisterInstrumentResult
    {
        InvalidInstrumentName = -3,
        RegisteredInstrumentsOverflow = -2,
        ConnectionFailed = -1,
        Success = 0,
        InstrumentAlreadyRegistered = 1,
    }
}
