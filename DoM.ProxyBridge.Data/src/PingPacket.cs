/*
 * Carries an optional authentication key under the PingProxy id: a boolean presence flag, followed
 * by the 64-bit key only when the flag is set.
 */
using System.IO;
using BelvaNex.Forex.Data;
using DoM.ProxyBridge.Data.Enums;

namespace DoM.ProxyBridge.Data
{
    public class PingPacket : Packet
    {
        public long? AuthKey { get; private set; }
        public bool HasKey { get; private set; }

        public PingPacket()
        : base((int)ProxyPacketId.PingProxy)
        {
        }

        public PingPacket(long? authKey)
        : base((int)ProxyPacketId.PingProxy)
        {
            AuthKey = authKey;
            // HasKey records whether a key was given, and SerializeData relies on it to decide
            // whether AuthKey.Value is written.
            HasKey = authKey != null;
        }

        protected override void SerializeData(BinaryWriter writer)
        {
            writer.Write(HasKey);
            if(HasKey)
            {
                writer.Write(AuthKey.Value);
            }
        }

        protected override void DeserializeData(BinaryReader reader)
        {
            // When the flag is false, nothing more is read and AuthKey stays null, as the
            // parameterless constructor left it.
            HasKey = reader.ReadBoolean();
            if(HasKey)
            {
                AuthKey = (long)reader.ReadUInt64();
            }
        }
    }
}
