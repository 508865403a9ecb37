/*
 * Abstract base for servers that send packets to their clients: start, stop, dispose and the
 * client count are forwarded to an inner BroadcastServer, and subclasses call SendPacket with a
 * writer they have filled.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.IO;
using NLog;

namespace BelvaNex.Forex.Network
{
    public abstract class PacketBroadcastServer : INetworkServer, IDisposable
    {
        private readonly BroadcastServer server;
        public int ConnectedClientCount { 
            get {
                return server.ConnectedClientCount;
            } 
        }

        public PacketBroadcastServer(int port)
        {
            this.server = new BroadcastServer(port);
        }

        public PacketBroadcastServer(IPEndPoint localEP)
        {
            this.server = new BroadcastServer(localEP);
        }

        public void Start()
        {
            server.Start();
        }

        public void Stop()
        {
            server.Stop();
        }

        protected void SendPacket(BinaryWriter writer)
        {
            // Expects a MemoryStream-backed writer such as PacketPreparer.Prepare returns; with
            // any other stream the `as` cast passes null.
            server.Broadcast(writer.BaseStream as MemoryStream);
        }

        public virtual void Dispose()
        {
            server.Dispose();
        }
    }
}
