/*
 * Answers a ping with a single 64-bit seed under the PingProxyReply id.
 */
using System.IO;
using BelvaNex.Forex.Data;
using DoM.ProxyBridge.Data.Enums;

namespace DoM.ProxyBridge.Data
{
    public class PingReplyPacket : Packet
    {
        public long Seed { get; private set; }

        /// <summary>
        /// The parameterless constructor leaves Seed at 0 until DeserializeData reads it from the
        /// stream.
        /// </summary>
        public PingReplyPacket()
        : base((int)ProxyPacketId.PingProxyReply)
        {
        }

        public PingReplyPacket(long seed)
        : base((int)ProxyPacketId.PingProxyReply)
        {
            Seed = seed;
        }

        protected override void SerializeData(BinaryWriter writer)
        {
            writer.Write(Seed);
        }

        protected override void DeserializeData(BinaryReader reader)
        {
            Seed = reader.ReadInt64();
        }
    }
}
