/*
 * Checks the depth-of-market wire protocol without a network. A PacketReader fed raw bytes must
 * split them into frames, rebuild every packet type, wait for partial frames and disconnect its
 * socket on bad input. AuthKeyGenerator is checked against a worked value, and TimeStampCache must
 * keep only the newest value per key.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BelvaNex.Forex.Collections;
using BelvaNex.Forex.Data;
using BelvaNex.Forex.Network;
using DoM.ProxyBridge.Data;
using DoM.ProxyBridge.Data.Enums;
using DoM.ProxyBridge.Security;
using Xunit;

namespace SmartOrders.Tests
{
    public class DoMProtocolTests
    {
        /// <summary>
        /// Records only whether the reader asked to disconnect, so a test can check that bad data
        /// closes the connection.
        /// </summary>
        private class FakeSocket : ISocketClient
        {
            public bool Disconnected;
            public void Disconnect() { Disconnected = true; }
        }

        /// <summary>
        /// The array is indexed by the numeric packet id, so it must be longer than the largest id
        /// registered, and ids left unregistered keep a null slot. Deregistration is left out on
        /// purpose, because AnUnknownPacketIdDropsTheConnection relies on it being unknown.
        /// </summary>
        private static PacketFactory[] AllPackets()
        {
            var factories = new PacketFactory[1029];
            factories[(int)ProxyPacketId.InstrumentRegistration] = () => new RegistrationInstrumentPacket();
            factories[(int)ProxyPacketId.PingProxy] = () => new PingPacket();
            factories[(int)ProxyPacketId.Authorization] = () => new AuthorizationPacket();
            factories[(int)ProxyPacketId.OrderBook] = () => new OrderBookPacket();
            factories[(int)ProxyPacketId.ConfirmationRegisterInstrument] = () => new ConfirmationRegInstrPacket();
            factories[(int)ProxyPacketId.PingProxyReply] = () => new PingReplyPacket();
            factories[(int)ProxyPacketId.AuthorizationResult] = () => new AuthorizationResultPacket();
            return factories;
        }

        /// <summary>
        /// ToArray copies the whole stream whatever its position, so the result is one complete
        /// frame as it would go over the socket.
        /// </summary>
        private static byte[] Frame(Packet packet)
        {
            return ((MemoryStream)packet.Serialize().BaseStream).ToArray();
        }

        /// <summary>
        /// OnSubscribed hands the reader the fake socket; the disconnect checks below depend on it.
        /// Each packet the reader rebuilds is appended to the list in arrival order, and the other
        /// two callbacks are ignored.
        /// </summary>
        private static (PacketReader reader, List<Packet> received, FakeSocket socket) NewReader()
        {
            var received = new List<Packet>();
            var socket = new FakeSocket();
            var reader = new PacketReader(AllPackets(), received.Add, n => { }, (g, e) => { });
            reader.OnSubscribed(socket);
            return (reader, received, socket);
        }

        [Fact]
        public void PacketsSurviveTheFrameRoundTrip()
        {
            var (reader, received, _) = NewReader();
            var time = new DateTime(2026, 12, 14, 10, 0, 0);
            var book = new OrderBookPacket("EURUSD", time,
                new[] { new OrderPrice(1.0851m, 250000m), new OrderPrice(1.085m, 250m) },
                new[] { new OrderPrice(1.0853m, 70000000m) });
            // All seven frames go into one buffer and one DataReceived call, so the reader must
            // find each frame boundary itself.
            var frames = new List<byte>();
            frames.AddRange(Frame(book));
            frames.AddRange(Frame(new ConfirmationRegInstrPacket("EUR/USD", RegisterInstrumentResult.InstrumentAlreadyRegistered)));
            frames.AddRange(Frame(new PingPacket(null)));
            frames.AddRange(Frame(new PingPacket(-9850)));
            frames.AddRange(Frame(new PingReplyPacket(42)));
            frames.AddRange(Frame(new AuthorizationPacket(42, 265725)));
            frames.AddRange(Frame(new AuthorizationResultPacket(true)));

            reader.DataReceived(new ArraySegment<byte>(frames.ToArray()));

            Assert.Equal(7, received.Count);
            var readBook = Assert.IsType<OrderBookPacket>(received[0]);
            Assert.Equal("EURUSD", readBook.Instrument);
            Assert.Equal(time, readBook.TimeStamp);
            Assert.Equal(new[] { 1.0851m, 1.085m }, new[] { readBook.Bids[0].Price, readBook.Bids[1].Price });
            // Volumes travel in thousands: below 1000 becomes one thousand, above 65 million is capped.
            Assert.Equal(new[] { 250000m, 1000m }, new[] { readBook.Bids[0].Volume, readBook.Bids[1].Volume });
            Assert.Equal(65000000m, readBook.Offers[0].Volume);
            var confirmation = Assert.IsType<ConfirmationRegInstrPacket>(received[1]);
            Assert.Equal(("EUR/USD", RegisterInstrumentResult.InstrumentAlreadyRegistered), (confirmation.Instrument, confirmation.Result));
            // A ping built with null carries no key, while -9850 checks that a negative key
            // survives.
            Assert.False(Assert.IsType<PingPacket>(received[2]).HasKey);
            Assert.Equal(-9850, Assert.IsType<PingPacket>(received[3]).AuthKey);
            Assert.Equal(42, Assert.IsType<PingReplyPacket>(received[4]).Seed);
            var authorization = Assert.IsType<AuthorizationPacket>(received[5]);
            Assert.Equal((42L, 265725L), (authorization.Seed, authorization.AuthKey));
            Assert.True(Assert.IsType<AuthorizationResultPacket>(received[6]).IsAuthorized);
        }

        [Fact]
        public void AFrameSplitAcrossReadsIsReadWhenComplete()
        {
            var (reader, received, _) = NewReader();
            byte[] frame = Frame(new RegistrationInstrumentPacket("EUR/USD"));

            // The first 11 bytes arrive in two reads and nothing may be delivered yet. The packet
            // must appear only once the rest arrives, which assumes the frame is longer than 11
            // bytes.
            reader.DataReceived(new ArraySegment<byte>(frame, 0, 5));
            reader.DataReceived(new ArraySegment<byte>(frame, 5, 6));
            Assert.Empty(received);
            reader.DataReceived(new ArraySegment<byte>(frame, 11, frame.Length - 11));

            Assert.Equal("EUR/USD", Assert.IsType<RegistrationInstrumentPacket>(Assert.Single(received)).Instrument);
        }

        [Fact]
        public void AFrameShorterThanItsHeaderDropsTheConnection()
        {
            var (reader, received, socket) = NewReader();
            byte[] frame = { 7, 0, 0, 0, 3, 0, 0, 0 };

            // Malformed input both throws out of DataReceived and disconnects the socket, and no
            // packet is delivered.
            Assert.Throws<InvalidDataException>(() => reader.DataReceived(new ArraySegment<byte>(frame)));
            Assert.True(socket.Disconnected);
            Assert.Empty(received);
        }

        [Fact]
        public void AnUnknownPacketIdDropsTheConnection()
        {
            var (reader, _, socket) = NewReader();
            // Its id has no factory in AllPackets, so the slot is null. Any exception is accepted,
            // but the socket must still be disconnected.
            byte[] frame = Frame(new DeregistrationInstrumentPacket("EUR/USD"));

            Assert.ThrowsAny<Exception>(() => reader.DataReceived(new ArraySegment<byte>(frame)));
            Assert.True(socket.Disconnected);
        }

        /// <summary>
        /// The expected key is the product of the two bracketed results below, 53145 * 5 = 265725,
        /// which is the key the round-trip test sends with seed 42.
        /// </summary>
        [Fact]
        public void AuthKeyFollowsTheFormula()
        {
            // 42 * 19 * (byte)42 * (short)42 = 1407672; 1407672 % 150503 = 53145; (42 % 17 - 42 % 13) = 8 - 3 = 5.
            Assert.Equal(265725L, AuthKeyGenerator.Generate(42));
            // With no seed there is no key, which is how a first ping without a key is matched.
            Assert.Null(AuthKeyGenerator.Generate(null));
        }

        [Fact]
        public void TimeStampCacheKeepsOnlyTheNewestValue()
        {
            // The two books differ only in their timestamps, one second apart.
            var cache = new TimeStampCache<string, OrderBookPacket>();
            var older = new OrderBookPacket("EURUSD", new DateTime(2026, 1, 1, 10, 0, 0), new OrderPrice[0], new OrderPrice[0]);
            var newer = new OrderBookPacket("EURUSD", new DateTime(2026, 1, 1, 10, 0, 1), new OrderPrice[0], new OrderPrice[0]);

            Assert.True(cache.TryAdd("EURUSD", older));
            Assert.True(cache.TryAdd("EURUSD", newer));
            // TryAdd accepts only a value newer than the one stored under that key, so an older
            // value or an equal timestamp is refused. Only one entry per key remains.
            Assert.False(cache.TryAdd("EURUSD", older));
            Assert.False(cache.TryAdd("EURUSD", newer));

            Assert.Same(newer, cache["EURUSD"]);
            Assert.Equal(1, cache.Count);
        }
    }
}
