/*
 * Serializes a snapshot of bids and offers for one instrument at one moment into a compact binary
 * form, and rebuilds it from that form. Each price level is stored as a fixed-point price with six
 * decimal places in a ulong, plus a volume in thousands squeezed into a ushort. Because of this,
 * deserialized values can differ from the originals. OrderPrice holds one level, and the packet
 * owns two arrays of them, written as count-prefixed lists with bids first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BelvaNex.Forex.Data;
using DoM.ProxyBridge.Data.Enums;

namespace DoM.ProxyBridge.Data
{
    public class OrderBookPacket : Packet, ITimeStamp
    {
        private static readonly decimal MaxVolumeValue = 65000000m;
        private static readonly decimal MinVolumeValue = 1000m;
        private static readonly decimal OneMillion = 1000000m;
        private static readonly decimal OneThousand = 1000m;

        public string Instrument { get; private set; }
        public DateTime TimeStamp { get; private set; }
        public OrderPrice[] Bids { get; private set; }
        public OrderPrice[] Offers { get; private set; }

        public OrderBookPacket()
        : base((int)ProxyPacketId.OrderBook)
        {
        }

        public OrderBookPacket(string instrument, DateTime timeStamp, OrderPrice[] bids, OrderPrice[] offers)
        : base((int)ProxyPacketId.OrderBook)
        {
            Instrument = instrument;
            Bids = bids;
            Offers = offers;
            TimeStamp = timeStamp;
        }

        /// <summary>
        /// ToArray copies both sequences, so later changes to the source collections do not reach
        /// the packet.
        /// </summary>
        public OrderBookPacket(string instrument, DateTime timeStamp, IEnumerable<OrderPrice> bids, IEnumerable<OrderPrice> offers)
        : this(instrument, timeStamp, bids.ToArray(), offers.ToArray())
        {
        }

        protected override void SerializeData(BinaryWriter writer)
        {
            writer.Write(Instrument);
            // Only Ticks is written, so the DateTimeKind is lost and the rebuilt TimeStamp has
            // Kind Unspecified.
            writer.Write(TimeStamp.Ticks);
            // Bids and Offers must be non-null. Each level then takes 10 bytes: an 8-byte price
            // followed by a 2-byte volume.
            writer.Write(Bids.Length);
            for (int i = 0; i < Bids.Length; ++i)
            {
                writer.Write(CompressPriceToUInt64(Bids[i].Price));
                writer.Write(CompressVolumeToUShort(Bids[i].Volume));
            }

            writer.Write(Offers.Length);
            for (int i = 0; i < Offers.Length; ++i)
            {
                writer.Write(CompressPriceToUInt64(Offers[i].Price));
                writer.Write(CompressVolumeToUShort(Offers[i].Volume));
            }
        }

        private ulong CompressPriceToUInt64(decimal price)
        {
            // Digits beyond six decimals are truncated, so 1.2345678 becomes 1234567 and decodes
            // to 1.234567. A scaled value outside the ulong range throws OverflowException.
            return (ulong)(price * OneMillion);
        }

        protected override void DeserializeData(BinaryReader reader)
        {
            Instrument = reader.ReadString();
            TimeStamp = new DateTime(reader.ReadInt64());

            // The counts come from the stream and size the arrays directly, so fields must be read
            // in exactly the order SerializeData wrote them.
            int bidCount = reader.ReadInt32();
            Bids = new OrderPrice[bidCount];
            for (int i = 0; i < bidCount; ++i)
            {
                decimal price = DecompressPriceToDecimal(reader.ReadUInt64());
                decimal volume = DecompressVolumeToDecimal(reader.ReadUInt16());
                Bids[i] = new OrderPrice(price, volume);
            }

            int offerCount = reader.ReadInt32();
            Offers = new OrderPrice[offerCount];
            for (int i = 0; i < offerCount; ++i)
            {
                decimal price = DecompressPriceToDecimal(reader.ReadUInt64());
                decimal volume = DecompressVolumeToDecimal(reader.ReadUInt16());
                Offers[i] = new OrderPrice(price, volume);
            }
        }

        private decimal DecompressPriceToDecimal(ulong compressedPrice)
        {
            return (decimal)compressedPrice / OneMillion;
        }

        private ushort CompressVolumeToUShort(decimal volume)
        {
            // Any volume under 1000, including zero, is stored as 1 and decodes to 1000.
            if (volume < MinVolumeValue)
            {
                return 1;
            }

            if (volume > MaxVolumeValue)
            {
                // The code is capped at 65000, which decodes to 65,000,000.
                return 65000;
            }

            // Only whole thousands are kept: 2,500,750 gives 2500, which decodes to 2,500,000.
            return (ushort)(volume / OneThousand);
        }

        private decimal DecompressVolumeToDecimal(ushort compressedVolume)
        {
            return compressedVolume * OneThousand;
        }
    }

    /// <summary>
    /// One price level that cannot be changed after construction; OrderBookPacket reads its Price
    /// and Volume when serializing.
    /// </summary>
    public class OrderPrice
    {
        public decimal Price { get; private set; }
        public decimal Volume { get; private set; }

        public OrderPrice(decimal price, decimal volume)
        {
            Price = price;
            Volume = volume;
        }
    }
}
