/*
 * Reports the outcome of removing an instrument as the instrument name followed by a
 * DeregisterInstrumentResult, sent under the ConfirmationDeregisterInstrument id.
 */
using System.IO;
using BelvaNex.Forex.Data;
using DoM.ProxyBridge.Data.Enums;

namespace DoM.ProxyBridge.Data
{
    public class ConfirmationDeregInstrPacket : Packet
    {
        public string Instrument { get; private set; }
        public DeregisterInstrumentResult Result { get; private set; }

        public ConfirmationDeregInstrPacket()
        : base((int)ProxyPacketId.ConfirmationDeregisterInstrument)
        {
        }

        public ConfirmationDeregInstrPacket(string instrument, DeregisterInstrumentResult result)
        : base((int)ProxyPacketId.ConfirmationDeregisterInstrument)
        {
            Instrument = instrument;
            Result = result;
        }

        protected override void SerializeData(BinaryWriter writer)
        {
            // BinaryWriter.Write(string) length-prefixes the text and throws on a null Instrument,
            // so Instrument must be set before serializing.
            writer.Write(Instrument);
            writer.Write((int)Result);
        }

        protected override void DeserializeData(BinaryReader reader)
        {
            Instrument = reader.ReadString();
            // The int is cast back without a range check, so a number outside the enum arrives as
            // an undefined DeregisterInstrumentResult.
            Result = (DeregisterInstrumentResult)reader.ReadInt32();
        }
    }
}
