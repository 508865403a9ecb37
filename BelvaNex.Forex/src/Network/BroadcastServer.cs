/*
 * Keeps a list of accepted TCP clients and sends the same bytes to each of them. The base server
 * hands each new connection to OnClientConnected, which turns on keep-alive and adds it to the
 * list. The byte array and MemoryStream overloads of Broadcast both pass an ArraySegment to the
 * third overload, which starts one asynchronous write per client; WriteCallback ends each write. A
 * client whose write fails to start or to finish is closed and dropped from the list.
 * clientListMutex guards the list, while socketMutex is held around starting and ending writes.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.IO;
using NLog;

namespace BelvaNex.Forex.Network
{
    public class BroadcastServer : NetworkServer
    {
        private static readonly NLog.Logger log = LogManager.GetCurrentClassLogger();

        private List<TcpClient> connectedClients;
        public int ConnectedClientCount { 
            get {
                lock(this.clientListMutex) {
                    return connectedClients.Count;
                }
            }
        }

        /// <summary>
        /// Taken by the count property, connection handling, Broadcast and the write callback
        /// alike, so the list is never changed while being read.
        /// </summary>
        private readonly object clientListMutex = new object();
        private readonly object socketMutex = new object();

        public BroadcastServer(int port) : base(port)
        {
            Init();
        }

        public BroadcastServer(IPEndPoint localEP) : base(localEP)
        {
            Init();
        }

        private void Init()
        {
            connectedClients = new List<TcpClient>();
        }

        /// <summary>
        /// Clients are kept in connectedClients alone: nothing takes them from the base class's
        /// queue here, so they are not put there.
        /// </summary>
        protected override void OnClientConnected(TcpClient client)
        {
            lock(clientListMutex) {
                client.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, true);
                connectedClients.Add(client);
            }
        }

        public void Broadcast(byte[] packet)
        {
            if(packet == null) throw new ArgumentNullException("packet");

            Broadcast(new ArraySegment<byte>(packet));
        }

        public void Broadcast(MemoryStream packet)
        {
            if(packet == null) throw new ArgumentNullException("packet");
            // Rejecting lengths of int.MaxValue or more keeps the (int) cast below from
            // overflowing.
            if(packet.Length >= int.MaxValue) throw new InvalidOperationException("packet can't be longer than " + (int.MaxValue - 1));

            // GetBuffer may return an array longer than the data, so the segment stops at Length
            // and spare capacity is not sent.
            var segment = new ArraySegment<byte>(packet.GetBuffer(), 0, (int)packet.Length);
            Broadcast(segment);
        }

        public void Broadcast(ArraySegment<byte> packet)
        {
            if (packet.Array == null) throw new ArgumentException("packet");

            // Failed clients are removed after the loop, since removing from connectedClients
            // inside its foreach would throw.
            var faultedConnections = new List<TcpClient>();

			lock(clientListMutex) {
				foreach(var client in connectedClients) {
					try {
                        var packetStream = client.GetStream();

						lock(socketMutex) {
                            // The client is passed as state so WriteCallback can find the stream
                            // whose write it must end.
                            packetStream.BeginWrite(packet.Array, packet.Offset, packet.Count, WriteCallback, client);
						}
					} catch(Exception) {
						log.Info("Could not write to socket " + client.Client.LocalEndPoint + ", removing from client list");
						faultedConnections.Add(client);
						continue;
					}
				}

				foreach(var client in faultedConnections) {
                    DisposeClientSafe(client);
					connectedClients.Remove(client);
				}
			}
        }

        private void DisposeClientSafe(TcpClient client)
        {
            try {
                client.Close();
			} catch {
				
			} 
        }

        private void WriteCallback(IAsyncResult ar)
        {
            var client = ar.AsyncState as TcpClient;
            if(client == null) {
                log.Error("Invalid async state - it is not a tcp client");
            } else {
                try {
					lock(socketMutex) {
						var packetStream = client.GetStream();
						packetStream.EndWrite(ar);
					}
				} catch {
					lock(clientListMutex) {
						// The client may already have been removed by Broadcast or another failed
						// callback, so it is closed and removed only once.
						if(connectedClients.Contains(client)) {
							// Reading RemoteEndPoint can throw once the socket is closed, so a
							// message without it is logged instead.
							try {
								log.Info("Could not write to socket " + client.Client.RemoteEndPoint + ", removing from client list");
							} catch {
								log.Info("Could not write to socket, removing from client list");
							}
							DisposeClientSafe(client);
							connectedClients.Remove(client);
						}
					}
				}
            }
        }
    }
}
