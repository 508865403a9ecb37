/*
 * Reports the outcome of adding an instrument, pairing its name with a RegisterInstrumentResult
 * that is written as a 32-bit integer after the string.
 */
using System.IO;
using BelvaNex.Forex.Data;
using DoM.ProxyBridge.Data.Enums;

namespace DoM.ProxyBridge.Data
{
    public class ConfirmationRegInstrPacket : Packet
    {
        /// <summary>
        /// Unlike Result, this property can still be changed after construction, so the name can be
        /// replaced before the packet is serialized.
        /// </summary>
        public string Instrument { get; set; }
        public RegisterInstrumentResult Result { get; private set; }

        public ConfirmationRegInstrPacket()
        : base((int)ProxyPacketId.ConfirmationRegisterInstrument)
        {
        }

        public ConfirmationRegInstrPacket(string instrument, RegisterInstrumentResult result)
        : base((int)ProxyPacketId.ConfirmationRegisterInstrument)
        {
            Instrument = instrument;
            Result = result;
        }

        protected override void SerializeData(BinaryWriter writer)
        {
            writer.Write(Instrument);
            // Negative codes such as ConnectionFailed (-1) are written as their 32-bit int value
            // and read back unchanged.
            writer.Write((int)Result);
        }

        protected override void DeserializeData(BinaryReader reader)
        {
            Instrument = reader.ReadString();
            Result = (RegisterInstrumentResult)reader.ReadInt32();
        }
    }
}
