/*
 * Manages one-cancels-the-other pairs of pending orders on the trading terminal. Start checks both
 * legs against the current quote and sends two pending-order commands. The results arrive in
 * OnCommandResult, which writes each returned ticket into the OcoState the pair shares. After
 * that, OnClosedOrder and OnModifyOrder react to terminal events: when one leg disappears or turns
 * into a market position, the other leg is closed through the command manager. Two dictionaries
 * map command ids and order tickets to the same OcoState, so both asynchronous results and
 * terminal events find their pair. OnOcoFinished clears a pair and prunes finished entries from
 * both maps.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Mvvm.Messaging;
using DoM.ProxyBridge.Data;
using NLog;
using SmartOrders.CommandResults;
using SmartOrders.Data;
using SmartOrders.Enums;
using SmartOrders.Messages;
using SmartOrders.MT4;
using SmartOrders.Orders;
using SmartOrders.UI.Messages;
namespace SmartOrders.Domain
{
	/// <summary>
	/// Acts as a command-result sink, an instrument sink and an observable message source at once;
	/// its only real work happens in the order, command and validation methods, and the sink
	/// callbacks below are empty.
	/// </summary>
	public class OcoHelper :
		ICommandSink,
		ISink,
		IAdvancedOrdersHelper,
		IObservable<Message>,
		IInstrumentSink,
		IClosedOrderSensitive,
		IModifiedOrderSensitive
	{
		#region NLog
		private static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();
		#endregion

		#region Static & Fields
		/// <summary>
		/// Receivers of Notify messages; Subscribe adds each observer at most once.
		/// </summary>
		private List<IObserver<Message>> observers;
		/// <summary>
		/// Command ids returned by PlaceOrder; entries are only added here and dropped when Clear
		/// replaces the set.
		/// </summary>
		private HashSet<int> placeOrderCommands;
		/// <summary>
		/// Command ids of close requests sent for pair legs; only added to, and reset by Clear.
		/// </summary>
		private HashSet<int> deleteOrderCommands;
		/// <summary>
		/// Pairs handed in through AddOrder that wait for ValidateActiveOrders, keyed by OCO ID so
		/// a pair added twice is stored once.
		/// </summary>
		private Dictionary<long, OCO> nonVerifiedOcos;
		/// <summary>
		/// Terminal order ticket to pair state, filled on a successful OpenPending result or by
		/// validation; OnClosedOrder and OnModifyOrder ignore any ticket missing here.
		/// </summary>
		private Dictionary<int, OcoState> orderIdToState;
		/// <summary>
		/// Command id to pair state, so OnCommandResult can route a result to its pair; results
		/// whose command id is absent are ignored.
		/// </summary>
		private Dictionary<int, OcoState> commandIdToState;
		private readonly ICommandManager commandManager;
		private readonly IOrdersProvider ordersProvider;
		private readonly IInstrumentInfoProvider instrumentProvider;
		private readonly IQuoteAggregator quoteAggregator;
		private readonly object mutex;
		/// <summary>
		/// When true, the event handlers dump both maps at debug level before and after their work,
		/// and OnOcoFinished logs each removal.
		/// </summary>
		private bool fullLog = true;
		#endregion

		#region Ctor
		/// <summary>
		/// Registers this instance with the command manager and with every instrument, so command
		/// results and instrument callbacks start arriving from these providers.
		/// </summary>
		public OcoHelper(ICommandManager commandManager, IInstrumentInfoProvider instrumentProvider, IOrdersProvider ordersProvider, IQuoteAggregator quoteAggregator)
		{
			this.commandManager = commandManager;
			this.instrumentProvider = instrumentProvider;
			this.ordersProvider = ordersProvider;
			this.quoteAggregator = quoteAggregator;
			commandManager.Register(this, true);
			instrumentProvider.RegisterAll(this, true);

			mutex = new object();
			observers = new List<IObserver<Message>>();
			placeOrderCommands = new HashSet<int>();
			deleteOrderCommands = new HashSet<int>();
			nonVerifiedOcos = new Dictionary<long, OCO>();
			orderIdToState = new Dictionary<int, OcoState>();
			commandIdToState = new Dictionary<int, OcoState>();
		}
		#endregion

		#region Private
		/// <summary>
		/// Checks one leg before sending and stops at the first failed rule, showing a window to
		/// the order manager and returning false. It checks, in order: a quote exists, the entry
		/// lies on the correct side of the market, SL and TP lie on the correct side of the open
		/// price, and lots are positive. Example: with ask 1.1000, a BuyLimit at 1.1000 fails
		/// because the price must be strictly below ask.
		/// </summary>
		private bool VerifyOrder(OrderData od)
		{
			string caption = "Błąd zlecenia";
			string message;

			Quote q = quoteAggregator.TryGetQuote(od.InstrumentName);

			// Without a quote there is no bid or ask to compare against, so the user is asked to
			// add the symbol to Market Watch.
			if(q == null)
			{
				message = "Dla symbolu " + od.InstrumentName + " nie ma kwotowań. Dodaj symbol do Market Watch";
				Notify(new WindowMessage(caption, message, false, MessageReceiver.OrderManager));

				return false;
			}

			decimal ask = q.Ask;
			decimal bid = q.Bid;
			OrderCommand oc = GetOrderCommand(od);

			if(oc == OrderCommand.BuyLimit && od.OpenPrice >= ask)
			{
				message = "Buy limit powienien być złożony po cenie niższej od bieżącej ceny ask. Ask: " + ask.ToString();
				Notify(new WindowMessage(caption, message, false, MessageReceiver.OrderManager));

				return false;
			}

			if(oc == OrderCommand.SellLimit && od.OpenPrice <= bid)
			{
				message = "Sell limit powienien być złożony po cenie wyższej od bieżcej ceny bid. Bid: " + bid.ToString();
				Notify(new WindowMessage(caption, message, false, MessageReceiver.OrderManager));

				return false;
			}

			if(oc == OrderCommand.BuyStop && od.OpenPrice <= ask)
			{
				message = "Buy Stop powienien być złożony po cenie wyższej od bieżcej ceny ask. Ask: " + ask.ToString();
				Notify(new WindowMessage(caption, message, false, MessageReceiver.OrderManager));

				return false;
			}

			if(oc == OrderCommand.SellStop && od.OpenPrice >= bid)
			{
				message = "Sell Stop powienien być złożony po cenie niższej od bieżcej ceny bid. Bid: " + bid.ToString();
				Notify(new WindowMessage(caption, message, false, MessageReceiver.OrderManager));
				return false;
			}

			// A stop loss or take profit of zero counts as unset and skips its side check, here
			// and in the three checks below.
			if((oc == OrderCommand.BuyLimit || oc == OrderCommand.BuyStop) && od.StopLoss > od.OpenPrice && od.StopLoss != decimal.Zero)
			{
				message = "Stop Loss powienien być złożony po cenie niższej od ceny kupna.";
				Notify(new WindowMessage(caption, message, false, MessageReceiver.OrderManager));
				return false;
			}

			if((oc == OrderCommand.BuyLimit || oc == OrderCommand.BuyStop) && od.TakeProfit < od.OpenPrice && od.TakeProfit != decimal.Zero)
			{
				message = "Take profit powienien być złożony po cenie wyższej od ceny kupna.";
				Notify(new WindowMessage(caption, message, false, MessageReceiver.OrderManager));
				return false;
			}

			if((oc == OrderCommand.SellLimit || oc == OrderCommand.SellStop) && od.StopLoss < od.OpenPrice && od.StopLoss != decimal.Zero)
			{
				message = "Stop Loss powienien być złożony po cenie wyższej od ceny sprzedaży.";
				Notify(new WindowMessage(caption, message, false, MessageReceiver.OrderManager));
				return false;
			}

			if((oc == OrderCommand.SellLimit || oc == OrderCommand.SellStop) && od.TakeProfit > od.OpenPrice && od.TakeProfit != decimal.Zero)
			{
				message = "Take profit powienien być złożony po cenie niższej od ceny sprzedaży.";
				Notify(new WindowMessage(caption, message, false, MessageReceiver.OrderManager));
				return false;
			}

			// Lot size is checked only after every price rule has passed.
			if(od.Lots <= decimal.Zero)
			{
				message = "Rozmiar zlecenia musi być większy od zera.";
				Notify(new WindowMessage(caption, message, false, MessageReceiver.OrderManager));
				return false;
			}

			return true;
		}
		/// <summary>
		/// Sends the leg as a pending order with absolute SL/TP, the OCO magic number and the pair
		/// name as comment. Only the command id is returned at once; the ticket arrives later in
		/// HandleOpenPendingCommand.
		/// </summary>
		private int PlaceOrder(OrderData od, string comment)
		{
			OrderCommand oc = GetOrderCommand(od);


			int commandId = commandManager.OrderSend(
				od.InstrumentName,
				oc,
				od.Lots,
				od.OpenPrice,
				0,
				od.StopLoss,
				od.TakeProfit,
				SlTpUnit.Absolute,
				comment,
				(int)MagicNumber.OneCancelsTheOther,
				DateTime.MinValue,
				true
			);


			placeOrderCommands.Add(commandId);
			return commandId;
		}
		/// <summary>
		/// Maps position and pending type to a terminal command, e.g. Short with Stop gives
		/// SellStop; a combination matching none of the four rules falls back to BuyLimit.
		/// </summary>
		private OrderCommand GetOrderCommand(OrderData od)
		{
			OrderCommand oc = OrderCommand.BuyLimit;

			if(od.PositionType == PositionType.Long && od.PendingType == PendingType.Stop) oc = OrderCommand.BuyStop;
			if(od.PositionType == PositionType.Long && od.PendingType == PendingType.Limit) oc = OrderCommand.BuyLimit;
			if(od.PositionType == PositionType.Short && od.PendingType == PendingType.Stop) oc = OrderCommand.SellStop;
			if(od.PositionType == PositionType.Short && od.PendingType == PendingType.Limit) oc = OrderCommand.SellLimit;

			return oc;
		}
		/// <summary>
		/// Re-checks a pair loaded from elsewhere against the terminal's current order list. If
		/// both leg IDs are zero the pair is cleared and an error is shown. For each leg, a ticket
		/// that is missing or already a market Buy/Sell clears the pair and closes the partner if
		/// it is still pending. Each leg that passes receives its own new OcoState in
		/// orderIdToState, so later terminal events reach the pair.
		/// </summary>
		private void ValidateActiveOrder(OCO oco)
		{


			IEnumerable<Meta4Order> ordersColl = ordersProvider.GetOrders();
			IEnumerable<OrderData> orderIdList = new List<OrderData>() { oco.FirstOrder, oco.SecondOrder };
			string title = "OCO - deaktywacja";
			string message = "";

			if(oco.FirstOrder.ID == 0 && oco.SecondOrder.ID == 0)
			{
				oco.Clear();

				message = string.Format("Co najmniej jedno ze zleceń oczekujących w zleceniu \"{0}\" nie istnieje.", oco.OrderName);


				Notify(new WindowMessage(title, message, true, MessageReceiver.Window, NotifyIcon.Error));
				log.Info("{0}, {1}", title, message);

				return;
			}

			foreach(var order in orderIdList)
			{
				Meta4Order meta4Order = null;
				var existingOrder = ordersColl.FirstOrDefault(o => o.Order == order.ID);

				bool remove = false;

				if(existingOrder != null && (existingOrder.Type == OrderCommand.Buy || existingOrder.Type == OrderCommand.Sell))
				{
					message = string.Format("Co najmniej jedno ze zleceń oczekujące w zleceniu \"{1}\" zostało zrealizowane.", existingOrder.Order, oco.OrderName);
					remove = true;
				}

				if(existingOrder == null)
				{
					message = string.Format("Co najmniej jedno ze zleceń oczekujących w zleceniu \"{0}\" nie istnieje.", oco.OrderName);
					remove = true;
				}

				if(remove)
				{
					// The partner's ticket is read before oco.Clear() is called on the pair.
					int secondOrderId = oco.GetOtherOrderId(order.ID);
					oco.Clear();

					if(secondOrderId != 0)
					{
						meta4Order = ordersColl.FirstOrDefault(o => o.Order == secondOrderId);

						// Only a partner that is still pending is closed; a partner that already
						// became a Buy or Sell position is left alone.
						if(meta4Order != null && meta4Order.Type != OrderCommand.Buy && meta4Order.Type != OrderCommand.Sell)
						{
							int id = commandManager.CloseOrder(meta4Order.Order, meta4Order.Symbol, true);
							deleteOrderCommands.Add(id);

							log.Info("{0}. Usuwam zlecenie {1}.", message, secondOrderId);
						}

						Notify(new WindowMessage(title, message, true, MessageReceiver.Window, NotifyIcon.Error));
					}

					// A leg that failed the check is not registered in orderIdToState.
					continue;
				}


				// An existing entry is kept, so a ticket that is already tracked keeps its state.
				if(!orderIdToState.ContainsKey(order.ID))
				{
					orderIdToState[order.ID] = new OcoState(oco);
				}
			}
		}
		/// <summary>
		/// Writes every key and state of both maps to the debug log, for tracing the handlers.
		/// </summary>
		private void Log()
		{
			log.Debug("OrderIdToState:");

			foreach(var kvp in orderIdToState)
				log.Debug("key : " + kvp.Key.ToString() + " value : " + kvp.Value.ToString());

			log.Debug("CommandIdToState:");

			foreach(var kvp in commandIdToState)
				log.Debug("key : " + kvp.Key.ToString() + " value : " + kvp.Value.ToString());
		}
		#endregion

		#region Public
		/// <summary>
		/// Swaps every tracking collection for an empty one while keeping the observers. Results
		/// and terminal events for earlier commands and tickets then find no state and are ignored.
		/// </summary>
		public void Clear()
		{
			placeOrderCommands = new HashSet<int>();
			deleteOrderCommands = new HashSet<int>();
			nonVerifiedOcos = new Dictionary<long, OCO>();
			orderIdToState = new Dictionary<int, OcoState>();
			commandIdToState = new Dictionary<int, OcoState>();
		}
		/// <summary>
		/// Advanced orders that are not OCO are ignored.
		/// </summary>
		public void AddOrder(AdvancedOrder ao)
		{
			OCO oco = ao as OCO;

			if(oco != null && !nonVerifiedOcos.ContainsKey(oco.ID)) nonVerifiedOcos.Add(oco.ID, oco);
		}
		/// <summary>
		/// Sends a close command for each leg using its current ID and links each command id to the
		/// leg's state when that ticket is tracked. Cleanup of the pair then happens when the
		/// DeleteSingle results reach HandleDeleteSingleCommand.
		/// </summary>
		public void Pause(AdvancedOrder ao)
		{
			OCO oco = ao as OCO;



			log.Info("Wysłana została komenda zatrzymania zlecenia zaawansowanego: \"{0}\".", ao.OrderName);

			int oId = oco.FirstOrder.ID;
			int id = commandManager.CloseOrder(oId, oco.FirstOrder.InstrumentName, true);
			deleteOrderCommands.Add(id);

			log.Info("Usuwam zlecenie oczekujące o ID {0} ze zlecenia zaawansowanego: \"{1}\".", oId, oco.OrderName);

			if(orderIdToState.ContainsKey(oId)) commandIdToState[id] = orderIdToState[oId];


			oId = oco.SecondOrder.ID;
			id = commandManager.CloseOrder(oId, oco.SecondOrder.InstrumentName, true);
			deleteOrderCommands.Add(id);

			log.Info("Usuwam zlecenie oczekujące o ID {0} ze zlecenia zaawansowanego: \"{1}\".", oId, oco.OrderName);

			if(orderIdToState.ContainsKey(oId)) commandIdToState[id] = orderIdToState[oId];
		}
		/// <summary>
		/// Nothing is sent unless both legs pass VerifyOrder. Both commands share one OcoState, and
		/// CommandsIds records which command belongs to the first and which to the second leg, for
		/// matching in HandleOpenPendingCommand.
		/// </summary>
		public void Start(AdvancedOrder ao)
		{
			OCO oco = ao as OCO;


			log.Info("Wysłana została komenda aktywacji zlecenia zaawansowanego: \"{0}\".", ao.OrderName);

			OcoState ocoState = new OcoState(oco);

			if(VerifyOrder(oco.FirstOrder) && VerifyOrder(oco.SecondOrder))
			{
				int id = PlaceOrder(oco.FirstOrder, oco.OrderName);
				commandIdToState[id] = ocoState;

				log.Info("Składam zlecenie oczekujące o parametrach {0} dla zlecenia zaawansowanego: \"{1}\".", oco.FirstOrder, oco.OrderName);

				int id2 = PlaceOrder(oco.SecondOrder, oco.OrderName);
				commandIdToState[id2] = ocoState;

				log.Info("Składam zlecenie oczekujące o parametrach {0} dla zlecenia zaawansowanego: \"{1}\".", oco.SecondOrder, oco.OrderName);

				ocoState.CommandsIds = Tuple.Create(id, id2);
			}
			else
			{
				// On a failed check the advanced-order bar is re-enabled through the
				// weak-reference messenger.
				WeakReferenceMessenger.Default.Send(new AdvMgmtBarEnableMessage(true));
			}
		}
		/// <summary>
		/// Validates each pair queued by AddOrder and then empties the queue, so a pair is checked
		/// once per AddOrder.
		/// </summary>
		public void ValidateActiveOrders()
		{
			foreach(OCO oco in nonVerifiedOcos.Values)
			{
				ValidateActiveOrder(oco);
			}

			nonVerifiedOcos.Clear();
		}
		/// <summary>
		/// Builds a stopped pair for the instrument: a long limit at the current ask and a short
		/// limit at the bid, 0.1 lots, no SL/TP. Returns null when no quote exists. The ID packs
		/// local time into decimal digit positions: milliseconds in the last three digits, seconds
		/// times 10^3, minutes times 10^5, then hour, day, month and year at 10^7, 10^9, 10^11 and
		/// 10^13. Example: minute 7, second 5 and millisecond 30 end the ID in 0705030.
		/// </summary>
		public AdvancedOrder MakeOrder(AdvancedOrderParameters parameters)
		{
			OcoParameters ocoParameters = parameters as OcoParameters;
			long id = (long)(DateTime.Now.Year * Math.Pow(10, 13) + DateTime.Now.Month * Math.Pow(10, 11) + DateTime.Now.Day * Math.Pow(10, 9) + DateTime.Now.Hour * Math.Pow(10, 7) + DateTime.Now.Minute * Math.Pow(10, 5) + DateTime.Now.Second * Math.Pow(10, 3) + DateTime.Now.Millisecond);
			Quote q = quoteAggregator.TryGetQuote(ocoParameters.Instrument);

			if(q == null) return null;

			decimal ask = q.Ask;
			decimal bid = q.Bid;
			InstrumentInfo info = instrumentProvider.TryGetInstrumentInfo(ocoParameters.Instrument);
			int digits = 0;

			if(info != null) digits = info.Digits;


			OrderData od1 = new OrderData(ocoParameters.Instrument, 0, 0.1M, ask, 0, 0, PositionType.Long, PendingType.Limit);
			OrderData od2 = new OrderData(ocoParameters.Instrument, 0, 0.1M, bid, 0, 0, PositionType.Short, PendingType.Limit);

			return new OCO(od1, od2) { OrderName = ocoParameters.Instrument, IsRunning = false, ID = id };
		}
		#endregion

		#region MT
		/// <summary>
		/// Handles a tracked ticket that left the terminal. While the pair is unfinished, the leg's
		/// ID is zeroed, the partner is closed and its command linked to the state. The user is
		/// told once, guarded by UnwantedRemovalNotificationHasBeenSent. Once the state reports
		/// finished, the pair is torn down and views are refreshed.
		/// </summary>
		public void OnClosedOrder(Meta4Order order)
		{
			OcoState os;
			bool isOcoState = orderIdToState.TryGetValue(order.Order, out os);

			if(isOcoState)
			{
				if(fullLog)
				{
					log.Debug(" OnClosedOrder START {0} ", order.Order);
					Log();
				}

				if(!os.IsFinished())
				{
					OCO oco = os.Oco;
					int otherOrderId = oco.GetOtherOrderId(order.Order);
					OrderData od = oco.GetOrderById(order.Order);

					// A ticket that no longer matches a leg of the pair stops handling here,
					// without the finish check.
					if(od == null) return;

					// The closed leg is marked as gone in the pair's data before the partner close
					// is sent.
					od.ID = 0;
					int id = commandManager.CloseOrder(otherOrderId, oco.GetOrderData(otherOrderId).InstrumentName, true);
					commandIdToState[id] = os;

					if(!os.UnwantedRemovalNotificationHasBeenSent)
					{
						string title = "OCO - deaktywacja";
						string message = string.Format("Jedno ze zleceń w \"{0}\" zostało usunięte. Usuwam \"{0}\".", oco.OrderName);


						Notify(new RefreshMessage(oco.ID));
						Notify(new WindowMessage(title, message, true, MessageReceiver.Window, NotifyIcon.Error));

						log.Info("Zlecenie o ID {0} będące częścią zlecenia zaawansowanego: \"{1}\" zostało usunięte. Usuwam {2}.", order.Order, oco.OrderName, otherOrderId);

						os.UnwantedRemovalNotificationHasBeenSent = true;
					}
				}


				// Checked again because the steps above changed the leg IDs and may have completed
				// the pair.
				if(os.IsFinished())
				{
					OnOcoFinished(os);

					Notify(new RefreshMessage(true));
					Notify(new RefreshMessage(os.Oco.ID));
				}

				if(fullLog)
				{
					log.Debug(" OnClosedOrder FINISH {0} ", order.Order);
					Log();
				}
			}
		}
		/// <summary>
		/// Reacts only to important changes of a tracked ticket while its pair is running. A type
		/// change means the pending leg became a market position: the partner is closed, the pair
		/// is cleared and finished, and success is reported. Any other change copies price, lots,
		/// SL and TP from the new order into the leg, so the pair mirrors edits made in the
		/// terminal.
		/// </summary>
		public void OnModifyOrder(Meta4Order oldOrder, Meta4Order newOrder, bool important)
		{
			OCO oco = null;
			OcoState os = null;

			bool isOcoState = orderIdToState.TryGetValue(newOrder.Order, out os);

			if(isOcoState)
			{
				oco = os.Oco;

				if(important && oco.IsRunning)
				{
					if(oldOrder.Type != newOrder.Type)
					{
						int otherOrderId = oco.GetOtherOrderId(oldOrder.Order);
						// The partner is closed using the filled leg's symbol.
						int id = commandManager.CloseOrder(otherOrderId, oldOrder.Symbol, true);
						commandIdToState[id] = os;
						deleteOrderCommands.Add(id);

						oco.Clear();

						string title = "OCO - realizacja";
						string message = string.Format("Zlecenie \"{0}\" zostało pomyślnie zrealizowane.", oco.OrderName);


						Notify(new RefreshMessage(oco.ID));
						Notify(new WindowMessage(title, message, true, MessageReceiver.Window, NotifyIcon.Info));

						log.Info("Zlecenie \"{0}\" zostało pomyślnie zrealizowane. Usuwam {1}.", oco.OrderName, otherOrderId);

						OnOcoFinished(os);

						return;
					}

					// When the same instance is passed as old and new order there is nothing to
					// copy.
					if(!ReferenceEquals(oldOrder, newOrder))
					{
						OrderData od = oco.GetOrderData(oldOrder.Order);

						if(od == null) return;

						od.OpenPrice = newOrder.OpenPrice;
						od.Lots = newOrder.Lots;
						od.StopLoss = newOrder.StopLoss;
						od.TakeProfit = newOrder.TakeProfit;

						string title = "OCO - modyfikacja";
						string message = string.Format("Zlecenie \"{0}\" zostało pomyślnie zmodyfikowane.", oco.OrderName);


						Notify(new RefreshMessage(oco.ID));
						Notify(new WindowMessage(title, message, true, MessageReceiver.Window, NotifyIcon.Info));

						log.Info("{0}, {1}", title, message);
					}
				}
			}
		}
		#endregion

		#region Command
		/// <summary>
		/// Only DeleteSingle and OpenPending results are considered, and only those whose command
		/// id was linked to a pair; all others return early.
		/// </summary>
		public void OnCommandResult(CommandResult commandResult)
		{
			if(commandResult.Type != CommandOrderResultType.DeleteSingle && commandResult.Type != CommandOrderResultType.OpenPending)
				return;

			if(fullLog)
			{
				log.Debug(" OnCommandResult {0} - {1} {2} ", commandResult.CommandId, commandResult.Ticket, commandResult.Type);
				Log();
			}


			OcoState ocoState;
			bool isOcoState = commandIdToState.TryGetValue(commandResult.CommandId, out ocoState);

			if(isOcoState)
			{
				switch(commandResult.Type)
				{
					case CommandOrderResultType.DeleteSingle:
						HandleDeleteSingleCommand(commandResult, ocoState);
						break;
					
					case CommandOrderResultType.OpenPending:
						HandleOpenPendingCommand(commandResult, ocoState);
						break;
				}
			}
		}
		/// <summary>
		/// Finds the leg by the deleted ticket; a ticket that belongs to no leg of the pair ends
		/// handling. If opening had failed, the pair is finished quietly because
		/// HandleOpenPendingCommand already reported the error. Otherwise, once the state reports
		/// finished, a success window is shown.
		/// </summary>
		private void HandleDeleteSingleCommand(CommandResult commandResult, OcoState state)
		{
			OrderData od = state.Oco.GetOrderById(commandResult.Ticket);

			if(od == null) return;


			// The leg is marked as gone only while the pair is unfinished.
			if(!state.IsFinished()) od.ID = 0;


			if(state.OpeningPendingsHasFailed)
				OnOcoFinished(state);
			else if(state.IsFinished())
			{
				string title = "Sukces";
				string message = string.Format("Zlecenie \"{0}\" zostało pomyślnie usunięte.", state.Oco.OrderName);

				OnOcoFinished(state);

				Notify(new RefreshMessage(state.Oco.ID));
				Notify(new WindowMessage(title, message, true, MessageReceiver.OrderManager));

				log.Info("{0}, {1}.", title, message);
			}

			if(fullLog)
			{
				log.Debug("OnCommandResult - DELETE COMMAND FINISH {0} - {1} {2} ", commandResult.CommandId, commandResult.Ticket, commandResult.Type);
				Log();
			}
		}
		/// <summary>
		/// Needs instrument info to build the notification text; without it the result is dropped
		/// and not marked as handled. On success the ticket is registered and stored in the leg
		/// whose command id matches CommandsIds, and once both legs have tickets the pair is marked
		/// running. Any failure sets a flag; after both results are handled, the leg that did open
		/// is closed and an error is shown. Example: first leg succeeds with ticket 501 and second
		/// fails, so after the second result ticket 501 is closed.
		/// </summary>
		private void HandleOpenPendingCommand(CommandResult commandResult, OcoState state)
		{
			string title, message;
			bool success;

			InstrumentInfo info = instrumentProvider.TryGetInstrumentInfo(commandResult.InstrumentName);

			if(info == null) return;

			commandResult.GetNotificationText(info, out title, out message, out success);

			if(success)
			{
				orderIdToState[commandResult.Ticket] = state;

				// Both comparisons run, so the ticket goes to whichever leg sent this command.
				if(state.CommandsIds.Item1 == commandResult.CommandId) state.Oco.FirstOrder.ID = commandResult.Ticket;
				if(state.CommandsIds.Item2 == commandResult.CommandId) state.Oco.SecondOrder.ID = commandResult.Ticket;

				if(state.OrdersFilled())
				{
					state.Oco.IsRunning = true;

					string titleSuccess = "Sukces";
					string messageSuccess = string.Format("Zlecenie \"{0}\" zostało pomyślnie aktywowane.", state.Oco.OrderName);



					Notify(new RefreshMessage(state.Oco.ID));
					Notify(new WindowMessage(titleSuccess, messageSuccess, success, MessageReceiver.OrderManager));
				}
			}
			else
			{
				state.OpeningPendingsHasFailed = true;
			}

			// Marked only after the success or failure branch, so OpeningPendingsHasBeenHandled
			// sees this result as complete.
			state.MarkPendingAsHandled(commandResult.CommandId);

			if(state.OpeningPendingsHasBeenHandled() && state.OpeningPendingsHasFailed)
			{
				OrderData canceledOrder = state.GetOrderToBeClosed();
				OrderData failedOrder = state.Oco.GetOrderData(commandResult.Ticket);

				// No close is sent when no leg opened successfully, but the error is still shown.
				if(canceledOrder != null)
				{
					int id = commandManager.CloseOrder(canceledOrder.ID, canceledOrder.InstrumentName, true);
					commandIdToState[id] = state;

					log.Info("W zleceniu \"{0}\" nastąpił błąd przy składaniu zlecenia o parametrach: \"{1}\". Usuwam poprawnie złożone zlecenie {2}.", state.Oco.OrderName, failedOrder, canceledOrder.ID);

					deleteOrderCommands.Add(id);
				}

				string titleFail = "Błąd";
				string messageFail = string.Format("W zleceniu \"{0}\" nastąpił błąd przy składaniu zleceń oczekujących.", state.Oco.OrderName);



				Notify(new RefreshMessage(false));
				Notify(new WindowMessage(titleFail, messageFail, false, MessageReceiver.Window, NotifyIcon.Error));
			}

			log.Debug(state.ToString());

			// Wypisanie komunikatu
			log.Info("{0}, {1}, {2}.", commandResult.InstrumentName, title, message);

			if(fullLog)
			{
				log.Debug(" OnCommandResult - PLACE COMMAND FINISH {0} - {1} {2} ", commandResult.CommandId, commandResult.Ticket, commandResult.Type);
				Log();
			}
		}
		#endregion

		#region Sink
		/// <summary>
		/// Instrument callbacks are empty; the pair logic is driven only by command results and
		/// order events.
		/// </summary>
		public void OnPriceChanged(string instrumentName, decimal bid, decimal ask, decimal spread, decimal marginRequired) { }
		public void OnInfoChanged(InstrumentInfo info) { }
		public void OnAggregationChanged(decimal totalPosition, decimal totalPL, decimal totalPLWithCommission, decimal totalPipsPL, decimal totalPipsPLWithCommission, decimal totalAverage, decimal balance) { }
		#endregion

		#region DoM
		/// <summary>
		/// Depth-of-market callbacks are empty as well.
		/// </summary>
		public void OnDepthOfMarketChanged(OrderBookPacket orderBook) { }
		public void OnSubcribedDoMInstrument() { }
		public void OnUnsuscribedDoMInstrument(bool connectionFailed) { }
		#endregion

		#region Observers
		/// <summary>
		/// Returns an Unsubscriber over the same list, which the caller disposes to stop receiving
		/// messages.
		/// </summary>
		public IDisposable Subscribe(IObserver<Message> observer)
		{
			if(!observers.Contains(observer)) observers.Add(observer);

			return new Unsubscriber(observers, observer);
		}
		/// <summary>
		/// Delivers the message synchronously on the caller's thread to each observer in
		/// subscription order.
		/// </summary>
		public void Notify(Message message)
		{
			foreach(var observer in observers)
			{
				observer.OnNext(message);
			}
		}
		/// <summary>
		/// Can be called repeatedly: only the first call per state clears the pair and sets
		/// HasBeenCleared. It then removes every entry whose state reports finished from both maps,
		/// including entries of other finished pairs. The caller's method name is read from the
		/// stack for the debug log.
		/// </summary>
		private void OnOcoFinished(OcoState state)
		{
			if(fullLog) log.Debug("Has been cleared {0}. Called from: {1}", state.HasBeenCleared, new System.Diagnostics.StackFrame(1).GetMethod().Name);
			if(state.HasBeenCleared) return;

			state.Oco.Clear();
			state.HasBeenCleared = true;


			if(fullLog) log.Debug("OrderIdToState will be cleared now");
			// ToList copies the matches first, because entries are removed from the dictionary
			// while looping.
			foreach(var kvp in orderIdToState.Where(kvp => kvp.Value.IsFinished()).ToList())
			{
				if(fullLog) log.Debug("Oco with id {0} will be removed", kvp.Value.Oco.ID);
				orderIdToState.Remove(kvp.Key);
			}

			if(fullLog) log.Debug("CommandIdToState will be cleared now");
			foreach(var kvp in commandIdToState.Where(kvp => kvp.Value.IsFinished()).ToList())
			{
				if(fullLog) log.Debug("Oco with id {0} will be removed", kvp.Value.Oco.ID);
				commandIdToState.Remove(kvp.Key);
			}

			if(fullLog) log.Debug("Oco state finished");
		}
		#endregion
	}
}
