/*
 * Carries a single authorization outcome under the AuthorizationResult id, encoded on the wire as
 * one boolean.
 */
using System.IO;
using BelvaNex.Forex.Data;
using DoM.ProxyBridge.Data.Enums;

namespace DoM.ProxyBridge.Data
{
    public class AuthorizationResultPacket : Packet
    {
        public bool IsAuthorized { get; private set; }

        /// <summary>
        /// The parameterless constructor leaves IsAuthorized false until DeserializeData fills it
        /// from the stream.
        /// </summary>
        public AuthorizationResultPacket()
        : base((int)ProxyPacketId.AuthorizationResult)
        {
        }

        public AuthorizationResultPacket(bool isAuthorized)
        : base((int)ProxyPacketId.AuthorizationResult)
        {
            IsAuthorized = isAuthorized;
        }

        protected override void SerializeData(BinaryWriter writer)
        {
            // BinaryWriter stores the flag as a single byte.
            writer.Write(IsAuthorized);
        }

        protected override void DeserializeData(BinaryReader reader)
        {
            IsAuthorized = reader.ReadBoolean();
        }
    }
}
