/*
 * Carries a seed and an authentication key in one packet tagged with the Authorization id, writing
 * and reading both as 64-bit integers in the same order.
 */
using System.IO;
using BelvaNex.Forex.Data;
using DoM.ProxyBridge.Data.Enums;

namespace DoM.ProxyBridge.Data
{
    public class AuthorizationPacket : Packet
    {
        public long Seed { get; private set; }
        public long AuthKey { get; private set; }

        public AuthorizationPacket()
        : base((int)ProxyPacketId.Authorization)
        {
        }

        public AuthorizationPacket(long seed, long authKey)
        : base((int)ProxyPacketId.Authorization)
        {
            Seed = seed;
            AuthKey = authKey;
        }

        /// <summary>
        /// Seed must be written before AuthKey because DeserializeData reads them back in that
        /// order, so changing either side alone mixes up the two values.
        /// </summary>
        protected override void SerializeData(BinaryWriter writer)
        {
            writer.Write(Seed);
            writer.Write(AuthKey);
        }

        protected override void DeserializeData(BinaryReader reader)
        {
            Seed = reader.ReadInt64();
            AuthKey = reader.ReadInt64();
        }
    }
}
