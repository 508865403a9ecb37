/*
 * Asks for one instrument to be removed, carrying only its name as a length-prefixed string under
 * the InstrumentDeregistration id.
 */
using System.IO;
using BelvaNex.Forex.Data;
using DoM.ProxyBridge.Data.Enums;

namespace DoM.ProxyBridge.Data
{
    public class DeregistrationInstrumentPacket : Packet
    {
        public string Instrument { get; private set; }

        public DeregistrationInstrumentPacket()
        : base((int)ProxyPacketId.InstrumentDeregistration)
        {
        }

        public DeregistrationInstrumentPacket(string instrument)
        : base((int)ProxyPacketId.InstrumentDeregistration)
        {
            Instrument = instrument;
        }

        protected override void SerializeData(BinaryWriter writer)
        {
            // Instrument must be non-null here, and the parameterless constructor leaves it null
            // until DeserializeData runs.
            writer.Write(Instrument);
        }

        protected override void DeserializeData(BinaryReader reader)
        {
            Instrument = reader.ReadString();
        }
    }
}
