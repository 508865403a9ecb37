using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace BelvaNex.Forex.Network
{
    /// <summary>
    /// Creates outbound connections
    /// </summary>
    public class SocketConnector
    {
        /// <summary>
        /// Creates socket connector
        /// </summary>
        public SocketConnector() { }

        /// <summary>
        /// Connects to remote endpoint
        /// </summary>
        /// <param name="remoteEndPoint"></param>
        public SocketClient Connect(IPEndPoint remoteEndPoint)
        {
            return Connect(remoteEndPoint, null);
        }

        /// <summary>
        /// Connects to remote endpoint
        /// </summary>
        /// <param name="remoteEndPoint"></param>
        public SocketClient Connect(IPEndPoint remoteEndPoint, SynchronizationContext syncCtx)
        {
            var nativeClient = new TcpClient();
            // Blocks until connected; a failure throws here, and the TcpClient created above is
            // never closed.
            nativeClient.Connect(remoteEndPoint);

            return new SocketClient(nativeClient, syncCtx);
        }

        /// <summary>
        /// Connects to remote endpoint
        /// </summary>
        /// <param name="remoteEndPoint"></param>
        public Task<SocketClient> ConnectAsync(IPEndPoint remoteEndPoint)
        {
            return ConnectAsync(remoteEndPoint, null);
        }

        /// <summary>
        /// Connects to remote endpoint
        /// </summary>
        /// <param name="remoteEndPoint"></param>
        public Task<SocketClient> ConnectAsync(IPEndPoint remoteEndPoint, SynchronizationContext syncCtx)
        {
            var client = new TcpClient();

            // The state object carries the client and context into the continuation, which reads
            // them back from AsyncState.
            var connectTask = Task.Factory.FromAsync<IPAddress, int>(client.BeginConnect, client.EndConnect, remoteEndPoint.Address, remoteEndPoint.Port, new ClientConnectionState(client, syncCtx));

            return connectTask.ContinueWith((t) =>
            {
                var clientState = (ClientConnectionState)t.AsyncState;

                // A faulted connect is rethrown wrapped in an AggregateException, so the returned
                // task faults with a nested aggregate.
                if (t.Exception != null) throw t.Exception;

                return new SocketClient(clientState.Client, clientState.SyncCtx);
            });
        }

        /// <summary>
        /// Meant to store the attempting connection socket and sync context necessary for creating the client connection object
        /// </summary>
        private class ClientConnectionState
        {
            public TcpClient Client { get; private set; }
            public SynchronizationContext SyncCtx { get; private set; }

            public ClientConnectionState(TcpClient client, SynchronizationContext ctx)
            {
                Client = client;
                SyncCtx = ctx;
            }
        }
    }
}
