/*
 * Splits a received byte stream into packets and hands each one to the caller. DataReceived
 * appends every chunk to receiveBuffer and, while a complete packet is buffered, cuts it off,
 * builds it through the factory indexed by its id and passes it to the dataReceived delegate. A
 * packet starts with a 4-byte total length that counts the header, followed by a 4-byte id, the
 * layout PacketPreparer writes. OnSubscribed must supply the socket client before data arrives,
 * since every rejection path disconnects it before throwing.
 */
using BelvaNex.Forex.Data;
using NLog;
using System;
using System.Collections.Generic;
using System.IO;

namespace BelvaNex.Forex.Network
{
    public class PacketReader : ISocketClientReceiver
    {
        private const int CapacityUnknown = -1;
        /// <summary>
        /// Byte offsets of the two header fields within a buffered packet.
        /// </summary>
        private const int MessageLengthStartSection = 0;
        private const int MessageLengthEndSection = 3;
        private const int MessageIdStartSection = 4;
        private const int MessageIdEndSection = 7;

        private readonly NLog.Logger log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Holds bytes that do not yet form a whole packet between DataReceived calls.
        /// </summary>
        private List<byte> receiveBuffer = new List<byte>();
        private Action<Packet> dataReceivedDelegate;
        private Action<int> dataSentDelegate;
        private Action<bool, Exception> disconnectedDelegate;
        /// <summary>
        /// Indexed by packet id; each entry creates an empty packet.
        /// </summary>
        private PacketFactory[] packetHandlers;
        private ISocketClient socketClient;

        public PacketReader(PacketFactory[] packetFactories, Action<Packet> dataReceived, Action<int> dataSent, Action<bool, Exception> disconnected)
        {
            this.packetHandlers = packetFactories;
            this.dataReceivedDelegate = dataReceived;
            this.dataSentDelegate = dataSent;
            this.disconnectedDelegate = disconnected;
        }

        private Packet ReadPacket(int packetLength, int packetId, byte[] packetBuffer)
        {
            Packet packet = null;

            try
            {
                // An id outside the array, including a negative one, or a null entry throws here
                // and is caught below.
                packet = packetHandlers[packetId]();
            }
            catch (Exception ex)
            {
                log.DumpExceptionError("Unexpected MessageId (Id = " + packetId + ")", ex);
                socketClient.Disconnect();
                throw;
            }

            using (var ms = new MemoryStream(packetBuffer))
            using (var br = new BinaryReader(ms))
            {
                try
                {
                    // The stream starts at the header, so Deserialize reads the length and id
                    // bytes first.
                    packet.Deserialize(br);
                }
                catch (Exception ex)
                {
                    log.DumpExceptionError("Deserializing packet error", ex);
                    socketClient.Disconnect();
                    throw;
                }
            }
            
            return packet;
        }

        public void Disconnected(bool graceful, Exception exception)
        {
            if (disconnectedDelegate == null) throw new ArgumentNullException("Disconnected delegate is null");
            disconnectedDelegate(graceful, exception);
        }

        public virtual void DataReceived(ArraySegment<byte> buffer)
        {
            if (dataReceivedDelegate == null) throw new ArgumentNullException("Data received delegate is null");

            var messageLengthBuffer = new byte[4];
            var messageIdBuffer = new byte[4];

            var bufferToAdd = new byte[buffer.Count];
            Buffer.BlockCopy(buffer.Array, buffer.Offset, bufferToAdd, 0, buffer.Count);
            receiveBuffer.AddRange(bufferToAdd);
            while (true)
            {
                // Fewer than 8 bytes cannot hold a header yet, so wait for more.
                if (receiveBuffer.Count < 8) return;

                receiveBuffer.CopyTo(MessageLengthStartSection, messageLengthBuffer, 0, 4);
                int messageLength = BitConverter.ToInt32(messageLengthBuffer, 0);
                // A length below 8 cannot even cover its own header, e.g. 5; the stream cannot be
                // resynchronised, so all buffered bytes are dropped.
                if (messageLength < MessageIdEndSection + 1)
                {
                    log.Error("Invalid message length (Length = " + messageLength + ")");
                    receiveBuffer.Clear();
                    socketClient.Disconnect();
                    throw new InvalidDataException("Invalid message length (Length = " + messageLength + ")");
                }
                // Partial packet: e.g. length 20 with 14 bytes buffered returns and keeps them; a
                // later 10-byte chunk makes 24, this packet is taken and 4 bytes remain for the
                // next header.
                if (messageLength > receiveBuffer.Count) return;

                receiveBuffer.CopyTo(MessageIdStartSection, messageIdBuffer, 0, 4);
                int messageId = BitConverter.ToInt32(messageIdBuffer, 0);

                var packetBuffer = new byte[messageLength];
                receiveBuffer.CopyTo(0, packetBuffer, 0, messageLength);
                // Removed before parsing, so a packet that fails is not parsed again on the next
                // call.
                receiveBuffer.RemoveRange(0, messageLength);

                var packet = ReadPacket(messageLength, messageId, packetBuffer);
                dataReceivedDelegate(packet);
            }
        }

        public void DataSent(int bytesSent)
        {
            if (dataSentDelegate == null) throw new ArgumentNullException("Data sent delegate is null");
            dataSentDelegate(bytesSent);
        }

        public void OnSubscribed(ISocketClient socketClient)
        {
            this.socketClient = socketClient;
        }
    }
}
