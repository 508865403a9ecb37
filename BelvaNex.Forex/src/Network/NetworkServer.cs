/*
 * Accepts TCP connections on one local endpoint and queues them for consumers. Start opens the
 * listener and issues an asynchronous accept; each completion hands the client to
 * OnClientConnected, which by default adds it to a blocking queue, and then re-arms exactly one
 * new accept. GetConnectedClient blocks a consumer thread until a client is queued. The mutex
 * serialises listener calls made by Start, Stop, the accept callback and the rescheduler, which
 * run on different threads.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using NLog;

namespace BelvaNex.Forex.Network
{
    public class NetworkServer : INetworkServer, IDisposable
    {
        private static readonly NLog.Logger log = LogManager.GetCurrentClassLogger();

        private readonly TcpListener tcpListener;
        private readonly IPEndPoint localEP;
        private readonly BlockingCollection<TcpClient> connectedClientsQueue;
        private readonly object mutex;

        public NetworkServer(IPEndPoint localEP)
        {
            mutex = new object();
            connectedClientsQueue = new BlockingCollection<TcpClient>();
            this.localEP = localEP;
            this.tcpListener = new TcpListener(localEP);
        }

        public NetworkServer(int port) : this(new IPEndPoint(IPAddress.Any, port))
        {
            
        }

        public void Start()
        {
            try
            {
                lock(mutex) {
                    // Backlog 20 caps how many connections the OS holds pending before they are
                    // accepted.
                    tcpListener.Start(20);
                    tcpListener.BeginAcceptTcpClient(AcceptTcpClientCallback, null);
                }
            }
            catch (SocketException ex)
            {
                log.DumpExceptionError("Error while starting tcp listener", ex);
                throw;
            }
        }

        public void Stop()
        {
            try
            {
                lock(mutex) {
                    tcpListener.Stop();
                }
            }
            catch (SocketException ex)
            {
                log.DumpExceptionError("Error while stoping tcp listener", ex);
                throw;
            }
        }

        private void AcceptTcpClientCallback(IAsyncResult ar)
        {
            try
            {
                lock(mutex) {
                    var client = tcpListener.EndAcceptTcpClient(ar);
                    log.Info("Client connected from {0}", client.Client.RemoteEndPoint);
                    OnClientConnected(client);
                }
            }
            catch (ObjectDisposedException)
            {
                // Returning here skips the reschedule below, so this path ends the accept loop, as
                // happens once the listener has been stopped.
                return;
            }
            catch (SocketException ex)
            {
                log.DumpExceptionError("Socket error while accepting tcp client", ex);
            }
            catch (Exception ex)
            {
                log.DumpExceptionError("Generic error while accepting tcp client", ex);
            }
            // Reached after success or after a logged error, so one bad connection does not stop
            // accepting.
            ScheduleAcceptTcpClient(0);
        }

        private void ScheduleAcceptTcpClient(int delayMs)
        {
            try
            {
                // Retries sleep a pool thread for delayMs before trying again.
                if(delayMs > 0) Thread.Sleep(delayMs);
                lock(mutex)
                    tcpListener.BeginAcceptTcpClient(AcceptTcpClientCallback, null);
            }
            catch
            {
                // If re-arming fails, a new task retries after 5000 ms, and it keeps retrying
                // every 5000 ms for as long as it fails.
                log.Debug("Scheduling re-accept client after some time");
                Task.Factory.StartNew(() => ScheduleAcceptTcpClient(5000));
            }
        }

        /// <summary>
        /// An override replaces the queueing, and GetConnectedClient then only returns clients the
        /// override adds.
        /// </summary>
        protected virtual void OnClientConnected(TcpClient client)
        {
            connectedClientsQueue.Add(client);
        }

        public TcpClient GetConnectedClient()
        {
            // Blocks until a client is available; each queued client is returned to exactly one
            // caller.
            return connectedClientsQueue.Take();
        }

        public void Dispose()
        {
            // Only the queue is disposed; the listener is stopped through Stop.
            connectedClientsQueue.Dispose();
        }

        public override bool Equals(object obj)
        {
            var server = obj as NetworkServer;
            // Two servers are equal when their local endpoints are equal.
            return server != null && EqualityComparer<IPEndPoint>.Default.Equals(localEP, server.localEP);
        }

        public override int GetHashCode()
        {
            return localEP != null ? localEP.GetHashCode() : 0;
        }
    }
}
