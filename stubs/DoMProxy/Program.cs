// Stand-in for the depth-of-market proxy server that the plug-in's DoMManager / PacketManager (SmartOrders.Domain)
// connects to over TCP. Built on BelvaNex.Forex.Network and the DoM.ProxyBridge.Data packets:
// it authorizes clients with AuthKeyGenerator, answers pings with a new seed, confirms instrument
// (de)registrations and relays the order books read from standard input to the clients subscribed
// to them. Start: DoMProxy.exe <port>. Input, one line each:
//   EUR/USD 1.0850:1000000,1.0849:2000000 | 1.0852:500000,1.0853:1500000   (instrument, bids | asks as price:volume)
//   drop                                                                    (disconnects every client)
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using BelvaNex.Forex.Data;
using BelvaNex.Forex.Network;
using DoM.ProxyBridge.Data;
using DoM.ProxyBridge.Data.Enums;
using DoM.ProxyBridge.Security;

namespace DoMProxy
{
    internal static class Program
    {
        private class Client
        {
            public SocketClient Socket;
            public string Name;
            public bool Authorized;
            public long? LastSeed;
            public readonly HashSet<string> Instruments = new HashSet<string>();
        }

        private static readonly List<Client> clients = new List<Client>();

        private static int Main(string[] args)
        {
            int port;
            if (args.Length != 1 || !int.TryParse(args[0], out port))
            {
                Console.Error.WriteLine("usage: DoMProxy.exe <port>");
                return 2;
            }

            // NetworkServer(int) would listen on every interface; GetConnectedClient blocks, so accept on a thread of its own.
            var server = new NetworkServer(new IPEndPoint(IPAddress.Loopback, port));
            server.Start();
            new Thread(() => { while (true) Accept(server.GetConnectedClient()); }) { IsBackground = true }.Start();
            Console.WriteLine("DoM proxy stand-in listening on 127.0.0.1:" + port);

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line == "") continue;
                if (line == "drop")
                {
                    foreach (var client in Snapshot()) client.Socket.Disconnect();
                    continue;
                }
                Relay(line);
                // The client queues each socket read on a context holding contextMaxQueueSize (default 5) callbacks; don't burst.
                Thread.Sleep(100);
            }
            server.Stop();
            return 0;
        }

        private static void Accept(TcpClient tcp)
        {
            var client = new Client { Socket = new SocketClient(tcp), Name = tcp.Client.RemoteEndPoint.ToString() };
            lock (clients) clients.Add(client);
            Console.WriteLine("client " + client.Name + " connected");
            // Slots are indexed by packet id: 1 registration, 2 deregistration, 3 ping, 4 authorization.
            var factories = new PacketFactory[] { null, () => new RegistrationInstrumentPacket(), () => new DeregistrationInstrumentPacket(), () => new PingPacket(), () => new AuthorizationPacket() };
            client.Socket.Subscribe(new PacketReader(factories, p => Received(client, p), _ => { }, (graceful, ex) =>
            {
                lock (clients) clients.Remove(client);
                Console.WriteLine("client " + client.Name + " disconnected");
            }));
            client.Socket.StartReceiving();
        }

        private static void Received(Client client, Packet packet)
        {
            if (packet is AuthorizationPacket auth)
            {
                client.Authorized = AuthKeyGenerator.Generate(auth.Seed) == auth.AuthKey;
                Send(client, new AuthorizationResultPacket(client.Authorized));
                Console.WriteLine("client " + client.Name + (client.Authorized ? " authorized" : " not authorized: wrong key"));
            }
            else if (packet is PingPacket ping)
            {
                // The first ping carries no key; each later one carries the key of the seed last sent.
                if (ping.AuthKey != AuthKeyGenerator.Generate(client.LastSeed))
                {
                    Console.WriteLine("client " + client.Name + " sent a wrong ping key: dropped");
                    throw new DisconnectClientException();
                }
                client.LastSeed = DateTime.Now.Ticks;
                Send(client, new PingReplyPacket(client.LastSeed.Value));
                Console.WriteLine("client " + client.Name + " pinged");
            }
            else if (!client.Authorized)
            {
                Console.WriteLine("client " + client.Name + " is not authorized: dropped");
                throw new DisconnectClientException();
            }
            else if (packet is RegistrationInstrumentPacket reg)
            {
                bool added;
                lock (clients) added = client.Instruments.Add(reg.Instrument);
                Send(client, new ConfirmationRegInstrPacket(reg.Instrument, added ? RegisterInstrumentResult.Success : RegisterInstrumentResult.InstrumentAlreadyRegistered));
                Console.WriteLine("client " + client.Name + " registered " + reg.Instrument + (added ? "" : " (already registered)"));
            }
            else if (packet is DeregistrationInstrumentPacket dereg)
            {
                bool removed;
                lock (clients) removed = client.Instruments.Remove(dereg.Instrument);
                Send(client, new ConfirmationDeregInstrPacket(dereg.Instrument, removed ? DeregisterInstrumentResult.Success : DeregisterInstrumentResult.InstrumentNotRegistered));
                Console.WriteLine("client " + client.Name + " deregistered " + dereg.Instrument + (removed ? "" : " (not registered)"));
            }
        }

        private static void Relay(string line)
        {
            OrderBookPacket book;
            try
            {
                int space = line.IndexOf(' ');
                string[] sides = line.Substring(space + 1).Split('|');
                if (space <= 0 || sides.Length != 2) throw new FormatException();
                book = new OrderBookPacket(line.Substring(0, space), DateTime.Now, Levels(sides[0]), Levels(sides[1]));
            }
            catch (Exception)
            {
                Console.WriteLine("ignored; expected: INSTRUMENT price:volume,... | price:volume,...  or  drop");
                return;
            }

            var frame = (MemoryStream)book.Serialize().BaseStream;
            List<Client> subscribers;
            lock (clients) subscribers = clients.Where(c => c.Instruments.Contains(book.Instrument)).ToList();
            int sent = subscribers.Count(c => Send(c, frame));
            Console.WriteLine("book " + book.Instrument + " (" + book.Bids.Length + " bids, " + book.Offers.Length + " asks) sent to " + sent + " client(s)");
        }

        private static OrderPrice[] Levels(string side)
        {
            return side.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Where(level => level.Trim() != "")
                .Select(level => level.Split(':'))
                .Select(pv => new OrderPrice(decimal.Parse(pv[0], CultureInfo.InvariantCulture), decimal.Parse(pv[1], CultureInfo.InvariantCulture)))
                .ToArray();
        }

        private static List<Client> Snapshot()
        {
            lock (clients) return clients.ToList();
        }

        private static bool Send(Client client, Packet packet)
        {
            return Send(client, (MemoryStream)packet.Serialize().BaseStream);
        }

        private static bool Send(Client client, MemoryStream frame)
        {
            try
            {
                client.Socket.Write(frame);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
