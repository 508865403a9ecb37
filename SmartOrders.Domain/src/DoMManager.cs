/*
 * Keeps a per-instrument count of DoM subscriptions and sends registration and deregistration
 * packets through a PacketManager. Connect builds a new single-thread synchronization context and
 * packet manager. It then posts a call to Initialize on that context, with SubscribeAllInstruments
 * as the callback, so the stored instruments can be registered again. A queue overflow or
 * disconnect event tells the instrument provider that each instrument is unsubscribed, detaches
 * the handlers and calls Connect again, and the count table is kept.
 */
using System;
using System.Collections.Generic;
using DoM.ProxyBridge.Data.Enums;
using BelvaNex.Forex.Threading;
using NLog;
using SmartOrders.Data;
using SmartOrders.Domain.Network;
using SmartOrders.Domain.Utils;
using SmartOrders.Config;

namespace SmartOrders.Domain {
    public class DoMManager : IDoMManager, ISubscriber {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        protected readonly object mutex = null;

        private readonly ISOConfig config;

        private readonly IInstrumentInfoProvider instrumentProvider;

        private PacketManager packetManager;
        SingleSynchronizationContext context;
        /// <summary>
        /// Maps the MT4-format instrument name to how many callers hold it. An entry is removed
        /// only when its last reference goes, which is also when the deregistration packet is sent.
        /// </summary>
        private Dictionary<string, int> subscribedInstruments = new Dictionary<string, int>();

        public DoMManager(IInstrumentInfoProvider instrumentProvider, ISOConfig config) {
            this.instrumentProvider = instrumentProvider;
            this.config = config;
            mutex = new object();
        }

        public void Connect() {
            // A new context is built on every call because the disconnect handler calls Connect
            // again; its queue limit comes from DoMSettings.
            context = new SingleSynchronizationContext(config.DoMSettings.ContextMaxQueueSize);
            packetManager = new PacketManager(context, instrumentProvider, config);
            // Both events share one handler, so an overflowing queue is treated the same as a lost
            // connection.
            packetManager.QueueOverflow += receiver_Disconnect;
            packetManager.Disconnect += receiver_Disconnect;
            context.Post(delegate (object o) {
                packetManager.Initialize(SubscribeAllInstruments);
                 }, null);
        }

        /// <summary>
        /// A copy taken under the mutex, so a reconnect can walk it while other callers subscribe
        /// or unsubscribe.
        /// </summary>
        private List<KeyValuePair<string, int>> GetSubscribedInstrumentsSnapshot() {
            lock(mutex)
                return new List<KeyValuePair<string, int>>(subscribedInstruments);
        }

        /// <summary>
        /// Walks a snapshot, so SendPacket runs without holding the mutex. The packet gets the name
        /// converted from MT4 format, while the provider gets the name as stored.
        /// </summary>
        private void SubscribeAllInstruments() {
            foreach(KeyValuePair<string, int> kvp in GetSubscribedInstrumentsSnapshot()) {
                var instrumentPacket = new DoM.ProxyBridge.Data.RegistrationInstrumentPacket(
                    InstrumentConverter.ConvertFromMT4Format(kvp.Key));

                packetManager.SendPacket(instrumentPacket);

                instrumentProvider.SubscribedDoMInstrument(kvp.Key);
            }
        }

        /// <summary>
        /// Leaves the count table untouched, so the Connect that follows re-registers the same
        /// instruments.
        /// </summary>
        private void UnsubscribeAllInstruments() {
            foreach(KeyValuePair<string, int> kvp in GetSubscribedInstrumentsSnapshot()) {
                instrumentProvider.UnsubsribedDoMInstrument(kvp.Key, true);
            }
        }

        /// <summary>
        /// A null packet manager gives ConnectionFailed, and missing settings or a DisplayDoMVolume
        /// of 0 give InvalidInstrumentName. Under the limit, a packet is sent: a new name gets
        /// count 1 and Success, while a known name gains one and gets InstrumentAlreadyRegistered.
        /// At the limit, a known name gains one without a packet, and with
        /// MaxSubscribedInstrumentCount 2 and two names held, a third name gets
        /// RegisteredInstrumentsOverflow.
        /// </summary>
        public RegisterInstrumentResult SubscribeInstrument(string instrumentName) {
            if(instrumentName == null)
                throw new ArgumentNullException("instrumentName");

            if(instrumentName == "")
                throw new ArgumentException("Instrument name can't be empty", "instrumentName");

            lock(mutex) {
                if(packetManager == null)
                    return RegisterInstrumentResult.ConnectionFailed;
                
                InstrumentSettings instrumentSetting;
                if(config.InstrumentsSettings.TryGetValue(instrumentName, out instrumentSetting) &&  instrumentSetting.DisplayDoMVolume != 0) {
                    if(subscribedInstruments.Count < config.DoMSettings.MaxSubscribedInstrumentCount) {
                        var instrumentPacket = new DoM.ProxyBridge.Data.RegistrationInstrumentPacket(
                    InstrumentConverter.ConvertFromMT4Format(instrumentName));

                        // Waits with the mutex held, so other subscribe and unsubscribe calls
                        // block until it returns.
                        packetManager.WaitForAuthorization(15000);

                        // A failed send leaves the count table unchanged.
                        if(!packetManager.SendPacket(instrumentPacket))
                            return RegisterInstrumentResult.ConnectionFailed;
                        
                        if(!subscribedInstruments.ContainsKey(instrumentName)) {
                            subscribedInstruments.Add(instrumentName, 1);
                        }
                        else
                        {
                            subscribedInstruments[instrumentName]++;
                            return RegisterInstrumentResult.InstrumentAlreadyRegistered;
                        }

                                               
                    } else
                    {
                        if(subscribedInstruments.ContainsKey(instrumentName))
                        {
                            subscribedInstruments[instrumentName]++;
                            return RegisterInstrumentResult.InstrumentAlreadyRegistered;
                        }
                        else return RegisterInstrumentResult.RegisteredInstrumentsOverflow;
                    }

                    return RegisterInstrumentResult.Success;
                }
                return RegisterInstrumentResult.InvalidInstrumentName;
            }
        }

        /// <summary>
        /// Drops one reference: a count of 2 becomes 1 with no packet, while a count of 1 removes
        /// the entry and sends a deregistration packet.
        /// </summary>
        public void UnsubscribeInstrument(string instrumentName) {
            if(instrumentName == null)
                throw new ArgumentNullException("instrumentName");

            if(instrumentName == "")
                throw new ArgumentException("Instrument name can't be empty", "instrumentName");

            lock(mutex) {
                if(packetManager == null)
                    return;

                int refCount;
                if(subscribedInstruments.TryGetValue(instrumentName, out refCount)) {
                    if (refCount>1) {
                        subscribedInstruments[instrumentName]--;
                    }
                    else
                    {
                        subscribedInstruments.Remove(instrumentName);
                        
                        var instrumentPacket = new DoM.ProxyBridge.Data.DeregistrationInstrumentPacket(
                        InstrumentConverter.ConvertFromMT4Format(instrumentName));

                        packetManager.SendPacket(instrumentPacket);
                    }
                }
                else
                    log.Debug("Instrument " + instrumentName + " was not subscribed");

                
            }
        }

        public bool IsInstrumentSubscribed(string instrumentName) {
            return subscribedInstruments.ContainsKey(instrumentName);
        }

        private void Clear() {
            packetManager.QueueOverflow -= receiver_Disconnect;
            packetManager.Disconnect -= receiver_Disconnect;
        }

        /// <summary>
        /// Clear must run before Connect replaces packetManager, because after that the old
        /// instance's handlers can no longer be detached.
        /// </summary>
        private void receiver_Disconnect() {
            UnsubscribeAllInstruments();
            Clear();
            Connect();
        }
    }
}
