/*
 * Wraps an already connected TcpClient and turns its network stream into callbacks on a set of
 * subscribed receivers. Reading is a chain of BeginRead calls: each completed read copies the
 * bytes out, hands them to every receiver, then starts the next read, until zero bytes or an
 * exception ends the chain. Writes copy the caller's bytes and start an asynchronous write whose
 * completion reports the byte count. Every notification goes through one dispatch routine that
 * either posts to the optional SynchronizationContext or calls receivers inline. A disconnect
 * notice reaches receivers at most once, guarded by a flag under the socket mutex.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace BelvaNex.Forex.Network
{
    /// <summary>
    /// Socket client wrapper
    /// </summary>
    public sealed class SocketClient : IDisposable, ISocketClient
    {
        /// <summary>
        /// One logger shared by all instances.
        /// </summary>
        private static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

        private readonly TcpClient tcpClient;
        /// <summary>
        /// Captured once at construction, while the LocalEndPoint and RemoteEndPoint properties
        /// read the socket again on each access.
        /// </summary>
        private readonly IPEndPoint localEP;
        private readonly IPEndPoint remoteEP;

        /// <summary>
        /// Serialized once here. Used by the address properties and by the disconnect log message.
        /// </summary>
        private readonly SocketAddress localEPSerialized;
        private readonly SocketAddress remoteEPSerialized;

        private readonly NetworkStream netStream;
        /// <summary>
        /// Reused by every read, so received bytes must be copied out before the next BeginRead.
        /// </summary>
        private readonly byte[] recvBuffer;

        /// <summary>
        /// When null, receivers run on whichever thread completes the socket operation.
        /// </summary>
        private readonly SynchronizationContext syncContext;

        /// <summary>
        /// Set by StartReceiving and never cleared, so receiving can be started only once per
        /// instance.
        /// </summary>
        private bool isReceiving;
        /// <summary>
        /// Locked on itself for every access. Being a set, it rejects a second registration of an
        /// equal receiver.
        /// </summary>
        private HashSet<ISocketClientReceiver> receivers;

        /// <summary>
        /// Serializes Begin and End calls on netStream and guards disconnectedBroadcasted.
        /// </summary>
        private object socketMutex;
        private bool disconnectedBroadcasted;

        /// <summary>
        /// Creates SocketClient wrapper with provided TcpClient
        /// </summary>
        public SocketClient(TcpClient tcpClient)
            : this(tcpClient, null)
        {
        }

        /// <summary>
        /// Creates SocketClient wrapper with provided TcpClient
        /// </summary>
        public SocketClient(TcpClient tcpClient, SynchronizationContext syncContext)
        {
            if (tcpClient == null) throw new ArgumentNullException("tcpClient");

            this.syncContext = syncContext;

            this.tcpClient = tcpClient;
            // The socket must already be connected. Both endpoints are read and serialized here,
            // and GetStream throws for an unconnected client.
            localEP = (IPEndPoint)tcpClient.Client.LocalEndPoint;
            remoteEP = (IPEndPoint)tcpClient.Client.RemoteEndPoint;

            localEPSerialized = localEP.Serialize();
            remoteEPSerialized = remoteEP.Serialize();

            netStream = tcpClient.GetStream();
            isReceiving = false;

            receivers = new HashSet<ISocketClientReceiver>();
            // A single read returns at most 8192 bytes, so a 20000-byte message arrives split over
            // at least three DataReceived calls.
            recvBuffer = new byte[8192];

            socketMutex = new object();
            disconnectedBroadcasted = false;
        }

        /// <summary>
        /// Socket's local endpoint
        /// </summary>
        public IPEndPoint LocalEndPoint
        {
            get { return (IPEndPoint)tcpClient.Client.LocalEndPoint; }
        }

        /// <summary>
        /// Socket's remote endpoint
        /// </summary>
        public IPEndPoint RemoteEndPoint
        {
            get { return (IPEndPoint)tcpClient.Client.RemoteEndPoint; }
        }

        /// <summary>
        /// Socket's local endpoint address
        /// </summary>
        public SocketAddress LocalEndPointAddress
        {
            get { return localEPSerialized; }
        }

        /// <summary>
        /// Socket's remote endpoint address
        /// </summary>
        public SocketAddress RemoteEndPointAddress
        {
            get { return remoteEPSerialized; }
        }

        /// <summary>
        /// Whether to use Nagle algorithm or not
        /// </summary>
        public bool UseNagleAlgorithm
        {
            get
            {
                // Nagle's algorithm is the inverse of NoDelay. Setting UseNagleAlgorithm to false
                // sets NoDelay to true, so small writes go out without coalescing.
                return !tcpClient.NoDelay;
            }
            set
            {
                tcpClient.NoDelay = !value;
            }
        }

        /// <summary>
        /// Adds a receiver to the internal list
        /// </summary>
        public IDisposable Subscribe(ISocketClientReceiver receiver)
        {
            lock (receivers)
            {
                var wasAdded = receivers.Add(receiver);

                // A duplicate is rejected before OnSubscribed runs, so a receiver is never told
                // twice for the same registration.
                if (!wasAdded) throw new InvalidOperationException("Receiver " + receiver?.ToString() + " is already registered");

                if (syncContext != null)
                {
                    // A posted OnSubscribed runs later on the context and may fire after Subscribe
                    // has returned. The inline branch runs while the receivers lock is still held.
                    syncContext.Post((_) => receiver.OnSubscribed(this), null);
                }
                else
                {
                    receiver.OnSubscribed(this);
                }

                // Disposing the returned handle removes the receiver. Disposing it again is
                // harmless because HashSet.Remove just returns false.
                return new ReceiverUnregisterHandler(() =>
                {
                    lock (receivers)
                    {
                        receivers.Remove(receiver);
                    }
                });
            }
        }

        /// <summary>
        /// Meant to start receiving data
        /// </summary>
        public void StartReceiving()
        {
            if (isReceiving) throw new InvalidOperationException("Socket is already receiving data");

            isReceiving = true;

            lock (socketMutex)
            {
                // The callback restarts the read itself, so this single call keeps receiving going
                // until disconnect.
                netStream.BeginRead(recvBuffer, 0, recvBuffer.Length, SocketReadCallback, null);
            }
        }

        /// <summary>
        /// Disconnects client, fires all receivers with "exception"
        /// </summary>
        public void Disconnect()
        {
            // Closing first makes any pending read fail. Whichever of this call and that read's
            // error path reaches OnDisconnected first decides the exception receivers see, and the
            // flag drops the other.
            this.Dispose();
            OnDisconnected(false, new DisconnectClientException());
        }

        /// <summary>
        /// Closes socket
        /// </summary>
        public void Close()
        {
            this.Dispose();
        }

        /// <summary>
        /// Closes socket
        /// </summary>
        public void Dispose()
        {
            try
            {
                // Errors from Close are swallowed, because Close, Disconnect and the dispatch
                // paths can each close the same client.
                tcpClient.Close();
            }
            catch {}
        }

        //----- Receiving done here -----
        private void SocketReadCallback(IAsyncResult asyncResult)
        {
            Exception exception = null;

            try
            {
                int received = 0;

                lock (socketMutex)
                {
                    // Taken under the same mutex as BeginRead and the write calls.
                    received = netStream.EndRead(asyncResult);
                }

                // Zero bytes means the remote side has closed its end. No new read is started, so
                // the chain stops here.
                if (received == 0)
                {
                    log.Info("Graceful disconnection");

                    // graceful disconnection
                    OnDisconnected(true, null);
                    return;
                }

                // Receivers are notified before the next read starts. With no sync context, the
                // next read waits until every receiver returns.
                OnDataReceived(received);

                lock (socketMutex)
                {
                    // Receive again
                    netStream.BeginRead(recvBuffer, 0, recvBuffer.Length, SocketReadCallback, null);
                }

                return;
            }
            catch (IOException ioex)
            {
                // Both catch blocks only record the exception. The single disconnect report after
                // them ends the read chain.
                log.DumpExceptionError("IO error while socket reading", ioex, true);
                exception = ioex;
            }
            catch (Exception ex)
            {
                log.DumpExceptionError("Generic error while socket reading", ex, true);
                exception = ex;
            }

            // Guarded so that a failure while notifying cannot escape the I/O completion callback.
            try
            {
                OnDisconnected(false, exception);
            }
            catch
            { }
        }


        //----- Sending done here -----
        /// <summary>
        /// Writes data to network stream
        /// </summary>
        public void Write(MemoryStream packet)
        {
            if (packet == null) throw new ArgumentNullException("packet");

            // Length is cast to int below, so anything from Int32.MaxValue up is refused.
            if (packet.Length >= Int32.MaxValue) throw new InvalidOperationException("packet can't be longer than " + (Int32.MaxValue - 1));

            // GetBuffer returns the whole underlying array, which can be longer than the data, so
            // the segment is cut to Length. It always starts at offset 0, whatever the stream's
            // Position.
            var data = new ArraySegment<byte>(packet.GetBuffer(), 0, (int)packet.Length);

            Write(data);
        }

        /// <summary>
        /// Writes data to network stream
        /// </summary>
        public void Write(byte[] data)
        {
            if (data == null) throw new ArgumentNullException("data");

            // The segment covers the entire array.
            Write(new ArraySegment<byte>(data));
        }

        /// <summary>
        /// Writes data to network stream
        /// </summary>
        public void Write(ArraySegment<byte> data)
        {
            // Must do this because the ArraySegment may not contain the entire buffer

            var buffer = new byte[data.Count];
            // Writing then no longer depends on the caller's array, which the caller may change or
            // reuse as soon as Write returns.
            Buffer.BlockCopy(data.Array, data.Offset, buffer, 0, data.Count);

            lock (socketMutex)
            {
                // The copy is passed as the async state so the callback can report its length.
                // Writes are not awaited, so several can be outstanding at once.
                netStream.BeginWrite(buffer, 0, buffer.Length, SocketWriteCallback, buffer);
            }
        }

        private void SocketWriteCallback(IAsyncResult asyncResult)
        {
            Exception exception = null;

            try
            {
                lock (socketMutex)
                {
                    netStream.EndWrite(asyncResult);
                }

                // The reported count is the copied buffer's length. Writing a 100-byte segment of
                // a 4096-byte array reports 100.
                var buff = (byte[])asyncResult.AsyncState;
                OnDataSent(buff.Length);

                return;
            }
            catch (IOException ioex)
            {
                log.DumpExceptionError("IO error while socket writing", ioex, true);
                exception = ioex;
            }
            catch (Exception ex)
            {
                log.DumpExceptionError("Generic error while socket writing", ex, true);
                exception = ex;
            }

            try
            {
                OnDisconnected(false, exception);
            }
            catch
            { }
        }

        //----- Utility to subscribers -----

        private void OnDisconnected(bool graceful, Exception exception)
        {
            // The placeholders are numbered out of argument order: {2} is the remote address, {0}
            // the graceful flag, {1} the exception.
            log.Debug("OnDisconnected (socket {2}). Graceful: {0}. Message: {1}", graceful, exception, remoteEPSerialized);

            lock (socketMutex)
            {
                // The first caller sets the flag and every later caller returns here. Receivers
                // are then notified outside the lock, so their callbacks never run holding
                // socketMutex.
                if (disconnectedBroadcasted)
                {
                    log.Debug("Not calling receivers with disconnected - already did");
                    return;
                }

                log.Debug("Setting disconnected broadcasted to true");

                disconnectedBroadcasted = true;
            }

            // If a receiver throws DisconnectClientException from this callback, the nested
            // OnDisconnected finds the flag already set and returns without notifying again.
            LaunchForReceivers((r) => r.Disconnected(graceful, exception));
        }

        private void OnDataReceived(Int32 bytesReceived)
        {
            // Must do this because data gets overwritten on next byte[] acceptance/receiving

            var data = new byte[bytesReceived];
            // For 300 received bytes, a fresh 300-byte array is filled, and the segment spans all
            // of it.
            Buffer.BlockCopy(recvBuffer, 0, data, 0, bytesReceived);
            var buffer = new ArraySegment<byte>(data, 0, bytesReceived);
            LaunchForReceivers((r) => r.DataReceived(buffer));
        }

        private void OnDataSent(Int32 bytesSent)
        {
            LaunchForReceivers((r) => r.DataSent(bytesSent));
        }

        private void LaunchForReceivers(Action<ISocketClientReceiver> action)
        {
            // This wrapper is used only when posting to the context. A posted callback runs on the
            // context's thread, so its DisconnectClientException would never reach the catch in
            // the loop below and is handled here instead.
            var postCallback = new SendOrPostCallback((r) =>
            {
                try
                {
                    action((ISocketClientReceiver)r);
                }
                catch (DisconnectClientException ex)
                {
                    log.Debug("Caught Disconnect client exception - disconnecting client");

                    try
                    {
                        tcpClient.Close();
                    }
                    catch
                    { }
                    OnDisconnected(false, ex);
                }
            });

            // The snapshot lets receivers subscribe or unsubscribe during dispatch, and no
            // receiver callback runs while the receivers lock is held.
            foreach (var receiver in GetReceiversSafe())
            {
                try
                {
                    if (syncContext != null)
                    {
                        syncContext.Post(postCallback, receiver);
                    }
                    else
                    {
                        action(receiver);
                    }
                }
                catch (DisconnectClientException ex)
                {
                    try
                    {
                        // Reading the remote endpoint can itself throw once the socket is closed,
                        // hence the fallback message without it.
                        log.Debug("Caught Disconnect client exception - disconnecting client " + tcpClient.Client.RemoteEndPoint?.ToString());
                    }
                    catch
                    {
                        log.Debug("Caught Disconnect client exception - disconnecting client");
                    }

                    try
                    {
                        tcpClient.Close();
                    }
                    catch
                    { }
                    OnDisconnected(false, ex);

                    // An inline receiver throwing DisconnectClientException closes the socket and
                    // stops delivery to the remaining receivers. Any other exception is ignored
                    // and dispatch continues.
                    break;
                }
                catch { }
            }
        }

        private ISocketClientReceiver[] GetReceiversSafe()
        {
            lock (receivers)
            {
                // Copies the set under its lock, so enumeration never sees a concurrent change.
                return receivers.ToArray();
            }
        }

        // --------------------

        private class ReceiverUnregisterHandler : IDisposable
        {
            private readonly Action unregisterAction;

            public ReceiverUnregisterHandler(Action action)
            {
                unregisterAction = action;
            }

            public void Dispose()
            {
                // Runs the removal action on every call.
                unregisterAction();
            }
        }
    }
}
