/*
 * Asks for one instrument to be added, sending only its name as a length-prefixed string under the
 * InstrumentRegistration id.
 */
using System.IO;
using BelvaNex.Forex.Data;
using DoM.ProxyBridge.Data.Enums;

namespace DoM.ProxyBridge.Data
{
    public class RegistrationInstrumentPacket : Packet
    {
        public string Instrument { get; private set; }

        public RegistrationInstrumentPacket()
        : base((int)ProxyPacketId.InstrumentRegistration)
        {
        }

        public RegistrationInstrumentPacket(string instrument)
        : base((int)ProxyPacketId.InstrumentRegistration)
        {
            Instrument = instrument;
        }

        protected override void SerializeData(BinaryWriter writer)
        {
            // A null Instrument makes BinaryWriter.Write throw, so the packet must be constructed
            // with a name before serializing.
            writer.Write(Instrument);
        }

        protected override void DeserializeData(BinaryReader reader)
        {
            Instrument = reader.ReadString();
        }
    }
}
