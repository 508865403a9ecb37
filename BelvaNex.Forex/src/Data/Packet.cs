using BelvaNex.Forex.Network;
using System.IO;

namespace BelvaNex.Forex.Data
{
    /// <summary>
    /// Abstract base class for all packets which are network-transferable.
    /// Concrete implementations write and read their own data.
    /// </summary>
    public abstract class Packet : IPacketSerializer
    {
        private readonly PacketPreparer packetPreparer;

        public Packet(int packetId)
        {
            // Each packet owns its own preparer, so serialization of different packets shares no
            // preparer.
            packetPreparer = new PacketPreparer();

            MessageId = packetId;
        }

        public int MessageId { get; private set; }

        /// <summary>
        /// Derived classes should override this method to write data to passed writer
        /// </summary>
        protected abstract void SerializeData(BinaryWriter writer);

        /// <summary>
        /// Derived classes should override this method to read data from passed reader
        /// </summary>
        protected abstract void DeserializeData(BinaryReader reader);

        /// <summary>
        /// Serializes packet data, prepared with the packet's message id
        /// </summary>
        public BinaryWriter Serialize()
        {
            return packetPreparer.Prepare((w) => SerializeData(w), MessageId);
        }

        /// <summary>
        /// Deserializes given binary stream into packet. If the message id
        /// doesn't match the packet's message id, exception will be thrown
        /// </summary>
        public void Deserialize(BinaryReader reader)
        {
            // The first Int32 is skipped without checking; the message id is expected as the
            // second Int32, matching the layout the preparer writes.
            reader.ReadInt32();
            var messageId = reader.ReadInt32();

            // A mismatch throws before DeserializeData runs, so the packet's fields are left
            // unchanged.
            if (this.MessageId != messageId)
            {
                throw new InvalidDataException("Unexpected message id (" + messageId.ToString() + ")");
            }

            this.DeserializeData(reader);
        }
    }
}
