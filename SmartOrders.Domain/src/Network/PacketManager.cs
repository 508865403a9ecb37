/*
 * Keeps one TCP connection to a depth-of-market proxy, authorizes over it, keeps it alive with
 * pings and turns the replies into calls on the instrument provider. Initialize connects, retrying
 * with growing delays and moving through the configured proxies, then attaches a PacketReader fed
 * by this class's factory table and callbacks. It then sends the authorization packet and starts
 * the ping timer. Incoming packets reach DataReceived, where a successful authorization reply
 * releases WaitForAuthorization callers and runs the subscribe callback. A disconnect or a queue
 * overflow on the synchronization context disposes the connection and raises Disconnect or
 * QueueOverflow for the owner.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using BelvaNex.Forex;
using BelvaNex.Forex.Data;
using BelvaNex.Forex.Network;
using BelvaNex.Forex.Threading;
using DoM.ProxyBridge.Data;
using DoM.ProxyBridge.Data.Enums;
using DoM.ProxyBridge.Security;
using NLog;
using SmartOrders.Config;
using SmartOrders.Domain.Utils;

namespace SmartOrders.Domain.Network
{
	public class PacketManager : IDisposable
	{
    private readonly NLog.Logger log = LogManager.GetCurrentClassLogger();
    /// <summary>
    /// Static, so shared by every instance; once Disconnected sets it, no code here clears it, so
    /// every later Initialize first waits 3 seconds.
    /// </summary>
    private static bool wasDisconnected = false; //used to determine if connection should be attempted after delay or if immediately
    /// <summary>
    /// Static index into ProxyConnectionsSettings, shared so a reconnect resumes after the last
    /// proxy used; the retry loop can push it past the list size, and the next Initialize reduces
    /// it modulo Count before indexing.
    /// </summary>
    private static int connSettingsIndex = 0;
		private readonly IInstrumentInfoProvider instrumentProvider;
    private readonly ISOConfig config;
    private SocketClient client;
		private IDisposable receiverDispose;
		private Timer pingTimer;
		private SynchronizationContext context;
		/// <summary>
		/// Last seed from a PingReplyPacket and the input for each ping's key; null until the first
		/// reply.
		/// </summary>
		private long? seed;
		private Action SubscribeAllInstruments;
		/// <summary>
		/// Set on a successful AuthorizationResultPacket and never reset here, so once it is set,
		/// later waits return at once.
		/// </summary>
		private readonly ManualResetEventSlim authorizationDoneEvent;

		/// <summary>
		/// Hooks the context's QueueOverflow before any connection exists, so an overflow is
		/// handled for the manager's whole lifetime.
		/// </summary>
		public PacketManager(SingleSynchronizationContext context, IInstrumentInfoProvider instrumentProvider, ISOConfig config)
		{
			this.context = context;
      this.instrumentProvider = instrumentProvider;
      this.config = config;
      context.QueueOverflow += context_QueueOverflow;

			authorizationDoneEvent = new ManualResetEventSlim();
		}

		/// <summary>
		/// Releases the receiver subscription first; the finally block still disposes the socket
		/// client and ping timer if that throws. receiverDispose and client are only assigned in
		/// Initialize.
		/// </summary>
		public void Dispose()
		{
			try
			{
				receiverDispose.Dispose();
			}
			finally
			{
				client.Dispose();
				if (pingTimer != null)
					pingTimer.Dispose();
			}
		}

		public void Initialize(Action subscribeAllInstruments)
		{
      TcpClient inputSocket = new TcpClient();
      // Delay in seconds slept after a failed attempt; it doubles after every pass of the loop.
      int reconnectDelay = config.DoMSettings.ReconnectStartQuantum;
      
       //if this is a reconnection try next connection settings. Otherwise use random settings
      if (wasDisconnected)
      {
        // Pause before reconnecting, then take the next proxy, wrapping around: with 3 settings,
        // index 2 becomes 0.
        Thread.Sleep(3000);
        connSettingsIndex = ((connSettingsIndex + 1) % config.DoMSettings.ProxyConnectionsSettings.Count);
      }
      else
      {
        // First connection: a random index in [0, Count), seeded with the current millisecond.
        connSettingsIndex = (new Random(DateTime.Now.Millisecond).Next(config.DoMSettings.ProxyConnectionsSettings.Count));
      }
      ProxyConnectionSettings connSettings = config.DoMSettings.ProxyConnectionsSettings[connSettingsIndex];

      //keep trying to connect (once connected this loop terminates)
      while (!inputSocket.Connected)
			{
        try
        {
          //Dns.GetHostEntry will resolve host name or return the IP if it is already an IP
          IPAddress proxyHost;
          // A literal address is used as is; otherwise the first DNS result is taken. If DNS
          // returns no addresses, proxyHost stays null, and Connect then throws into the general
          // catch below.
          if (!IPAddress.TryParse(connSettings.Host, out proxyHost))
          {
            var host = Dns.GetHostEntry(connSettings.Host);
            foreach (var addr in host.AddressList) 
            { 
              log.Debug("Resolved DoM host " + connSettings.Host + " to " + (addr == null ? null : addr.ToString()));
            }
            if (host.AddressList.Length != 0) proxyHost = host.AddressList[0];
          }

          inputSocket.Connect(new IPEndPoint(proxyHost, connSettings.Port));
          // client is only assigned once Connect has succeeded, and success also ends the loop, so
          // client is set after it.
          client = new SocketClient(inputSocket, context);
          log.Debug("Connected with proxy - " + connSettings.Host + ":" + connSettings.Port.ToString());
        }
        catch (SocketException socketEx)
        {
          log.DumpExceptionError("TcpClient connection error.", socketEx);
          Thread.Sleep(reconnectDelay * 1000);
        }
        catch (Exception ex)
        {
          log.DumpExceptionError("Cannot connec to DoM, error: ", ex);
          Thread.Sleep(reconnectDelay * 1000);
        }

				// With ReconnectStartQuantum 5 and ReconnectMaxDelay 60, failed attempts sleep 5,
				// 10, 20 and 40 seconds. The next doubling gives 80 > 60, so the delay resets to 5
				// and the loop moves on to the next proxy.
				reconnectDelay *= 2;
        if (reconnectDelay > config.DoMSettings.ReconnectMaxDelay)
        {
          reconnectDelay = config.DoMSettings.ReconnectStartQuantum;
          connSettings = config.DoMSettings.ProxyConnectionsSettings[(connSettingsIndex = connSettingsIndex + 1) % config.DoMSettings.ProxyConnectionsSettings.Count];
        }

      }
           
			// The reader builds packets from the id-indexed factory table and reports through
			// DataReceived, DataSent and Disconnected; it is attached before StartReceiving.
			receiverDispose = client.Subscribe(new PacketReader(GetPacketHandlers(), DataReceived, DataSent, Disconnected));
			client.StartReceiving();
			log.Debug("Initializing from thread: " + Thread.CurrentThread.ManagedThreadId.ToString());
			// Set before Authorize is sent, so the authorization reply always finds it.
			SubscribeAllInstruments = subscribeAllInstruments;
			Authorize();
			// The ping timer fires at once and then every 15 seconds, on thread-pool threads.
			pingTimer = new Timer(PingProxyCallback, null, 0, 15000);
		}

		private void Authorize()
		{
			// Sends the current tick count together with a key derived from it; the proxy's answer
			// is handled in DataReceived.
			long ticks = DateTime.Now.Ticks;
			long? key = AuthKeyGenerator.Generate(ticks);
			AuthorizationPacket packet = new AuthorizationPacket(ticks, key.Value);
			SendPacket(packet);
		}

		/// <summary>
		/// Writes packet to stream
		/// </summary>
		/// <returns>if packet is sent successfully</returns>
		public bool SendPacket(Packet packet)
		{
			// The serialized packet's base stream is written as a MemoryStream; any exception from
			// the write is logged at debug level and turned into a false return.
			BinaryWriter writer = packet.Serialize();

			try
			{
				client.Write(writer.BaseStream as MemoryStream);
			}
			catch
			{
				log.Debug("Could not write to proxy.");
				return false;
			}
			return true;
		}

		public void WaitForAuthorization(int millisecondsTimeout)
		{
			// Returns the same way whether authorization arrived or the timeout elapsed.
			authorizationDoneEvent.Wait(millisecondsTimeout);
		}

		/// <summary>
		/// Parses packet
		/// </summary>
		private void DataReceived(Packet packet)
		{
			// Dispatches on the concrete packet type made by the factory table; instrument names
			// are converted with ConvertToMT4Format before they reach the provider.
			if (packet is OrderBookPacket)
			{
				OrderBookPacket orderBookPacket = packet as OrderBookPacket;
				instrumentProvider.UpdateDepthOfMarket(InstrumentConverter.ConvertToMT4Format(orderBookPacket.Instrument), orderBookPacket);

				return;
			}
			else if (packet is ConfirmationRegInstrPacket)
			{
				ConfirmationRegInstrPacket regInstrPacket = packet as ConfirmationRegInstrPacket;
				// Success and already-registered both count as subscribed; overflow and invalid
				// name mark the instrument unsubscribed, and any other result is only logged.
				if (regInstrPacket.Result == RegisterInstrumentResult.InstrumentAlreadyRegistered || regInstrPacket.Result == RegisterInstrumentResult.Success)
				{
					instrumentProvider.SubscribedDoMInstrument(InstrumentConverter.ConvertToMT4Format(regInstrPacket.Instrument));
				}
				else
				{
					if (regInstrPacket.Result == RegisterInstrumentResult.RegisteredInstrumentsOverflow || regInstrPacket.Result == RegisterInstrumentResult.InvalidInstrumentName)
					{
						instrumentProvider.UnsubsribedDoMInstrument(InstrumentConverter.ConvertToMT4Format(regInstrPacket.Instrument), false);
					}
					log.Debug(string.Format("Registration instrument failed. (Instrument: {0}, Result = {1})", regInstrPacket.Instrument, regInstrPacket.Result.ToString()));
				}
			}
			else if (packet is ConfirmationDeregInstrPacket)
			{
				ConfirmationDeregInstrPacket deregInstrPacket = packet as ConfirmationDeregInstrPacket;
				if (deregInstrPacket.Result == DeregisterInstrumentResult.Success)
				{
					instrumentProvider.UnsubsribedDoMInstrument(InstrumentConverter.ConvertToMT4Format(deregInstrPacket.Instrument), false);
				}
				else
				{
					log.Debug(string.Format("Deregistration instrument failed. (Instrument: {0}, Result = {1})", deregInstrPacket.Instrument, deregInstrPacket.Result.ToString()));
				}
			}
			else if (packet is PingReplyPacket)
			{
				PingReplyPacket pingReplyPacket = packet as PingReplyPacket;
				// Kept as the input for the next ping's key.
				seed = pingReplyPacket.Seed;
			}
			else if (packet is AuthorizationResultPacket)
			{
				AuthorizationResultPacket authorizationResultPacket = packet as AuthorizationResultPacket;
				// A rejected authorization does nothing: the event stays unset and no instruments
				// are subscribed.
				if (authorizationResultPacket.IsAuthorized)
				{
					authorizationDoneEvent.Set();
					SubscribeAllInstruments();
				}
			}
			else
			{
				log.Debug("Received unknown packet type. PacketId = " + packet.MessageId.ToString());
			}
		}

		private void DataSent(Int32 bytesSent)
		{
		}

		private void Disconnected(bool graceful, Exception exception)
		{
      try
      {
        // Makes the next Initialize wait and rotate to another proxy instead of picking one at
        // random.
        wasDisconnected = true;
        log.Debug("Disconnected fired. Graceful: " + graceful.ToString() + ". Exception:");
        if (exception != null)
        {
          log.Debug(exception.Message);
          log.Debug(exception.StackTrace);
        }
        Dispose();
      }
      catch { }
      
			// Raised outside the try, so subscribers are told even if disposal threw.
			OnEvent(Disconnect);
		}

		private void PingProxyCallback(object obj)
		{
			// Before the first ping reply arrives, the seed is null; this includes the first tick,
			// which fires immediately.
			long? key = AuthKeyGenerator.Generate(seed);
			PingPacket packet = new PingPacket(key);
			SendPacket(packet);
		}

		private void OnEvent(Action action)
		{
			if (action != null) action.Invoke();
		}

		private PacketFactory[] GetPacketHandlers()
		{
			// Factory table indexed by ProxyPacketId, with length AuthorizationResult + 1, so each
			// listed id must not exceed that value; unlisted slots stay null.
			PacketFactory[] packetHandlers = new PacketFactory[(int)ProxyPacketId.AuthorizationResult + 1];
			packetHandlers[(int)ProxyPacketId.OrderBook] = delegate() { return new OrderBookPacket(); };
			packetHandlers[(int)ProxyPacketId.ConfirmationRegisterInstrument] = delegate() { return new ConfirmationRegInstrPacket(); };
			packetHandlers[(int)ProxyPacketId.ConfirmationDeregisterInstrument] = delegate() { return new ConfirmationDeregInstrPacket(); };
			packetHandlers[(int)ProxyPacketId.PingProxyReply] = delegate() { return new PingReplyPacket(); };
			packetHandlers[(int)ProxyPacketId.AuthorizationResult] = delegate() { return new AuthorizationResultPacket(); };

			return packetHandlers;
		}

    public event Action QueueOverflow;
    public event Action Disconnect;

    /// <summary>
    /// Handled like a disconnect (dispose, swallow errors, raise an event), but wasDisconnected is
    /// left unchanged.
    /// </summary>
    private void context_QueueOverflow()
    {
      log.Error("Queue overflow");
      try
      {
        Dispose();
      }
      catch { }
      OnEvent(QueueOverflow);
    }
  }
}
