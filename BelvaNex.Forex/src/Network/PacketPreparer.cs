/*
 * Builds one length-prefixed packet in memory: an 8-byte header of two placeholder ints, then the
 * body written by the caller's delegate, after which FinishPacket overwrites the header with the
 * total length and the packet id and rewinds the stream to 0 for reading.
 */
using System;
using System.IO;

namespace BelvaNex.Forex.Network
{
    public class PacketPreparer : IPacketPreparer
    {
        public PacketPreparer()
        {

        }

        protected BinaryWriter PrepareWriter()
        {
            var memoryStream = new MemoryStream();
            var writer = new BinaryWriter(memoryStream);
            writer.Write(0);
            writer.Write(0);
            return writer;
        }

        protected void FinishPacket(int packetId, BinaryWriter writer)
        {
            writer.BaseStream.Position = 0;
            // The length counts the header too, e.g. a 12-byte body gives 20.
            writer.Write((int)writer.BaseStream.Length);
            writer.Write(packetId);
            writer.BaseStream.Position = 0;
        }

        public BinaryWriter Prepare(Action<BinaryWriter> prepareDelegate, int packetId)
        {
            var writer = PrepareWriter();
            if(prepareDelegate == null) throw new ArgumentNullException("Prepare delegate is null");
            prepareDelegate(writer);
            FinishPacket(packetId, writer);
            return writer;
        }
    }
}
