/*
 * Caches reference data and the latest order book for each instrument, and forwards price,
 * aggregation, depth-of-market and subscription events to the sinks registered under that
 * instrument's name. Most public operations first validate their arguments. They then take the
 * shared mutex from ManagerBase and call CheckIfDisposed, so state changes and notifications for
 * all instruments run one at a time. UpdateInfo replaces the cached InstrumentInfo and notifies at
 * once, and ResendInstrumentInfo replays the cached one on request. UpdateDepthOfMarket stores
 * each order book with a running count, which TryGetDoMData passes to MT4.DoMData. A separate pair
 * of heartbeat fields records whether the experts flag was reported on recently.
 */
using System;
using System.Collections.Generic;
using NLog;
using DoM.ProxyBridge.Data;

namespace SmartOrders.Domain
{
	public class InstrumentInfoProvider : KeyedManagerBase<string, IInstrumentSink>, IInstrumentInfoProvider
	{
		private static readonly Logger log = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Latest InstrumentInfo per instrument name; each UpdateInfo replaces the whole entry
		/// rather than merging individual fields.
		/// </summary>
		private readonly Dictionary<string, InstrumentInfo> infoByName = new Dictionary<string, InstrumentInfo>();
		/// <summary>
		/// For each instrument, the most recent order book paired with how many books have arrived
		/// for it; the count starts at 1, grows by one per packet and is never reset, even after
		/// unsubscription.
		/// </summary>
		private readonly Dictionary<string, KeyValuePair<int, OrderBookPacket>> orderBooks = new Dictionary<string, KeyValuePair<int, OrderBookPacket>>();

		/// <summary>
		/// Starts at MinValue so IsExpertsEnabled stays false until the first UpdateHeartbeat call.
		/// </summary>
		private DateTime lastHeartbeat = DateTime.MinValue;
		/// <summary>
		/// Raw value from the last heartbeat; only exactly 1 counts as enabled, so 2 or -1 read as
		/// off.
		/// </summary>
		private int lastHeartbeatFlag = 0;

		public bool IsExpertsEnabled
		{
			get
			{
				lock (mutex)
				{
					// Both conditions must hold: a heartbeat at 10:00:00.0 with flag 1 keeps this
					// true until just before 10:00:02.0, after which it turns false with no
					// further call, because the age is measured on every read.
					return (lastHeartbeatFlag == 1) && (DateTime.Now - lastHeartbeat < TimeSpan.FromSeconds(2.0d));
				}
			}
		}

		public void UpdateHeartbeat(int expertsOn)
		{
			lock (mutex)
			{
				lastHeartbeat = DateTime.Now;
				lastHeartbeatFlag = expertsOn;
			}
		}

		#region KeyedManagerBase 

		/// <summary>
		/// Only the empty string is rejected here; Register already refuses null, and RegisterAll
		/// deliberately passes a null key, so this check must keep accepting null.
		/// </summary>
		protected override void RegisterParamsCheck(string key, IInstrumentSink sink, bool useSynchronizationContext)
		{
			if (key == "") throw new ArgumentException("Instrument name can't be empty", "instrumentName");
		}

		/// <summary>
		/// Same rule for removal: UnregisterAll passes a null key, so only the empty name is
		/// refused.
		/// </summary>
		protected override void UnregisterParamsCheck(string key, IInstrumentSink sink)
		{
			if (key == "") throw new ArgumentException("InstrumentName can't be empty", "instrumentName");
		}
		#endregion KeyedManagerBase 

		/// <summary>
		/// Returns the cached object itself, or null when no UpdateInfo has arrived for that name.
		/// </summary>
		public InstrumentInfo TryGetInstrumentInfo(string instrumentName)
		{
			if (instrumentName == null) throw new ArgumentNullException("instrumentName");
			if (instrumentName == "") throw new ArgumentException("InstrumentName can't be empty", "instrumentName");

			lock (mutex)
			{
				CheckIfDisposed();

				InstrumentInfo result = null;
				if (infoByName.TryGetValue(instrumentName, out result))
					return result;

				return null;
			}
		}

		/// <summary>
		/// Copies the current keys into a new list, so callers may change the result without
		/// touching the cache; this read takes no lock and does no disposal check.
		/// </summary>
		public List<string> TryGetInstrumentNames()
		{
			return new List<string>(infoByName.Keys);
		}

		public void UpdateInfo(
			string instrumentName,
			int digits,
			decimal point,
			decimal lotSize,
			decimal lowDayPrice,
			decimal highDayPrice,
			decimal tickValue,
			decimal swapLong,
			decimal swapShort,
			decimal margin,
			decimal minLots
			)
		{
			if (instrumentName == null) throw new ArgumentNullException("instrumentName");
			if (instrumentName == "") throw new ArgumentException("Instrument name can't be empty");
			// Digits must be 0 to 6 inclusive, and point must lie in (0, 1]: 0.0001 passes, while
			// 0 and 1.5 throw. Lot size must be strictly positive, day prices, tick value and
			// margin may be zero, and swaps and minLots are not checked at all.
			if (digits < 0 || digits > 6) throw new ArgumentOutOfRangeException("digits", "Digits must be between 0 and 6");
			if (point > 1.0m || point <= 0.0m) throw new ArgumentOutOfRangeException("point", "Point must be between 0 and 1");
			if (lotSize <= 0m) throw new ArgumentOutOfRangeException("lotSize", "Lot size must be a positive number");
			if (lowDayPrice < 0m) throw new ArgumentOutOfRangeException("lowDayPrice", "low day price must be a positive number");
			if (highDayPrice < 0m) throw new ArgumentOutOfRangeException("highDayPrice", "high day price must be a positive number");
			if (tickValue < 0m) throw new ArgumentOutOfRangeException("tickValue", "tick value must be a positive number");
			if (margin < 0m) throw new ArgumentOutOfRangeException("margin", "margin must be a positive number");

			lock (mutex)
			{
				CheckIfDisposed();

				InstrumentInfo newII = new InstrumentInfo(
					instrumentName,
					point,
					digits, lotSize,
					lowDayPrice,
					highDayPrice,
					tickValue,
					swapLong,
					swapShort,
					margin,
					minLots);

				// Overwrites any earlier entry for the same name, so the latest call wins for
				// every field.
				infoByName[instrumentName] = newII;

				// Called while the mutex is held; OnUpdateInfoChanged takes the same lock again,
				// which the C# lock allows on the same thread.
				this.OnUpdateInfoChanged(newII);
			}
		}

		public void ResendInstrumentInfo(string instrumentName)
		{
			if (instrumentName == null) throw new ArgumentNullException("instrumentName");
			if (instrumentName == "") throw new ArgumentException("Instrument name can't be empty");

			lock (mutex)
			{
				CheckIfDisposed();

				// Names with no cached info are ignored silently, so no sink is called.
				if (infoByName.ContainsKey(instrumentName))
				{
					log.Debug("Found instrument info for " + instrumentName + "; resending");
					this.OnUpdateInfoChanged(infoByName[instrumentName]);
				}
			}
		}

		/// <summary>
		/// Bid and ask must be strictly positive, while spread and margin pass through unchecked;
		/// prices are only forwarded to sinks, never stored here.
		/// </summary>
		public void UpdatePrice(string instrumentName, decimal bidPrice, decimal askPrice, decimal spread, decimal marginRequired)
		{
			if (instrumentName == null) throw new ArgumentNullException("instrumentName");
			if (instrumentName == "") throw new ArgumentException("Instrument name can't be empty", "instrumentName");
			if (bidPrice <= 0.0m) throw new ArgumentOutOfRangeException("Bid price must be a positive number");
			if (askPrice <= 0.0m) throw new ArgumentOutOfRangeException("Ask price must be a positive number");

			lock (mutex)
			{
				CheckIfDisposed();
				
				sinkHelper.CallAllSinksForKey(instrumentName,
						(sink) => sink.OnPriceChanged(instrumentName, bidPrice, askPrice, spread, marginRequired),
						"OnPriceUpdated",
						true
					);
			}
		}

		public void UpdateAggregation(
			string instrumentName,
			decimal totalPosition,
			decimal totalPL,
			decimal totalPLWithCommission,
			decimal totalPipsPL,
			decimal totalPipsPLWithCommission,
			decimal totalAverage,
			decimal balance)
		{
			if (instrumentName == null) throw new ArgumentNullException("instrumentName");
			if (instrumentName == "") throw new ArgumentException("Instrument name can't be empty", "instrumentName");
			// Zero is accepted for the average, but a negative value is not; the other totals,
			// including negative P/L, are not checked.
			if (totalAverage < 0.0m) throw new ArgumentOutOfRangeException("Total average must be greater than 0");

			lock (mutex)
			{
				CheckIfDisposed();
				
				sinkHelper.CallAllSinksForKey(instrumentName,
						(sink) => sink.OnAggregationChanged(
								totalPosition,
								totalPL,
								totalPLWithCommission,
								totalPipsPL,
								totalPipsPLWithCommission,
								totalAverage,
								balance),
						"OnAggregationChanged",
						true
					);
			}
		}

		/// <summary>
		/// The instrument argument is the key for both the cache and the sinks, while only
		/// orderBook.Instrument is validated; the two values are not compared.
		/// </summary>
		public void UpdateDepthOfMarket(string instrument, OrderBookPacket orderBook)
		{
			if (orderBook == null) throw new ArgumentNullException("orderBook");
			if (orderBook.Instrument == null) throw new ArgumentNullException("orderBook.Instrument");
			if (orderBook.Instrument == string.Empty) throw new ArgumentException("Instrument name can't be empty", "orderBook.Instrument");

			lock (mutex)
			{
				CheckIfDisposed();

				// Stores the book before notifying, so any TryGetDoMData call made after the
				// notification finds the packet just announced and its new count.
				RefreshOrderBook(instrument, orderBook);

				sinkHelper.CallAllSinksForKey(instrument,
						(sink) => sink.OnDepthOfMarketChanged(orderBook),
						"OnDepthOfMarketChanged",
						true
					);
			}
		}

		public void SubscribedDoMInstrument(string instrument)
		{
			if (instrument == null) throw new ArgumentNullException("instrument");
			if (instrument == "") throw new ArgumentException("Instrument name can't be empty", "instrument");

			lock (mutex)
			{
				CheckIfDisposed();

				sinkHelper.CallAllSinksForKey(instrument,
						(sink) => sink.OnSubcribedDoMInstrument(),
						"OnSubcribedDoMInstrument",
						true
					);
			}
		}

		/// <summary>
		/// A domSize of zero is allowed, since only negatives throw. Returns null until the first
		/// book arrives; after three UpdateDepthOfMarket calls for the same name, the count handed
		/// to DoMData is 3.
		/// </summary>
		public MT4.DoMData TryGetDoMData(string instrumentName, int domSize)
		{
			if (instrumentName == null) throw new ArgumentNullException("instrumentName");
			if (instrumentName == "") throw new ArgumentException("InstrumentName can't be empty", "instrumentName");

			if (domSize < 0) throw new ArgumentOutOfRangeException("DoMSize must be a positive number");

			lock (mutex)
			{
				CheckIfDisposed();

				KeyValuePair<int, OrderBookPacket> orderBookWithKey;
				if (orderBooks.TryGetValue(instrumentName, out orderBookWithKey))
				{
					return new MT4.DoMData(orderBookWithKey.Key, domSize, orderBookWithKey.Value);
				}
				return null;
			}
		}

		/// <summary>
		/// Only notifies sinks; the cached order book stays, so TryGetDoMData keeps returning the
		/// last packet afterwards.
		/// </summary>
		public void UnsubsribedDoMInstrument(string instrument, bool connectionFailed)
		{
			if (instrument == null) throw new ArgumentNullException("instrument");
			if (instrument == string.Empty) throw new ArgumentException("Instrument name can't be empty", "instrument");

			lock (mutex)
			{
				CheckIfDisposed();

				sinkHelper.CallAllSinksForKey(instrument,
						(sink) => sink.OnUnsuscribedDoMInstrument(connectionFailed),
						"OnUnsuscribedDoMInstrument",
						true
					);
			}
		}

		/// <summary>
		/// Expects the caller to hold the mutex. The first packet stores (1, book), and each later
		/// one stores (previous count + 1, new book), discarding the older packet.
		/// </summary>
		private void RefreshOrderBook(string instrumentName, OrderBookPacket newOrderBook)
		{
			KeyValuePair<int, OrderBookPacket> orderBookWithKey;
			if (orderBooks.TryGetValue(instrumentName, out orderBookWithKey))
			{
				orderBooks[instrumentName] = new KeyValuePair<int, OrderBookPacket>(orderBookWithKey.Key + 1, newOrderBook);
			}
			else
			{
				orderBooks[instrumentName] = new KeyValuePair<int, OrderBookPacket>(1, newOrderBook);
			}
		}

		#region OnChanged impl
		/// <summary>
		/// Dispatch uses ii.InstrumentName as the sink key, so that name is validated here rather
		/// than a separate argument; the lock is re-entered when the caller already holds it.
		/// </summary>
		protected void OnUpdateInfoChanged(InstrumentInfo ii)
		{
			if (ii == null) throw new ArgumentNullException("ii");
			if (ii.InstrumentName == null) throw new ArgumentNullException("ii.InstrumentName");
			if (ii.InstrumentName == "") throw new ArgumentException("ii.InstrumentName can't be an empty string", "ii");

			lock (mutex)
			{
				CheckIfDisposed();

				sinkHelper.CallAllSinksForKey(ii.InstrumentName,
						(sink) => sink.OnInfoChanged(ii),
						"OnInfoChanged",
						true
					);
			}
		}
		#endregion OnChanged impl
	}
}
