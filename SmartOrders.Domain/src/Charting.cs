/*
 * Keeps one overlay object for each pair of an order and a registered chart whose instrument
 * matches the order's symbol. RegisterChart records a ChartUIInfo per window handle and subscribes
 * to chart updates. It also subscribes to the orders provider once per instrument, using a
 * reference count. While running, a background DispatcherTimer fires every 0.33 s, refreshes each
 * chart's boundaries through image analysis and ticks every overlay. Order callbacks create,
 * update or close the overlays held in chartOrders, which is keyed by ticket. Overlay close
 * commands record their ids so that only those command results produce notifications and reach the
 * overlays. Stop closes the overlays but keeps the chart registrations, so a later Start rebuilds
 * them.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Threading;
using DoM.ProxyBridge.Data;
using NLog;
using SmartOrders.CommandResults;
using SmartOrders.Domain.Chart;
using SmartOrders.MT4;
using SmartOrders.UI;
using SmartOrders.UI.Views.ChartControls;
using SmartOrders.Windows;

namespace SmartOrders.Domain
{
	public class Charting : ICharting, IDisposable, IInstrumentSink, ISink, IChartSink, IOrderSink, ICommandSink
	{
		private IWindowManager windowManager;

		private IWindowConfig windowConfig;

		private IInstrumentInfoProvider instrumentProvider;

		private IChartUpdateProvider chartProvider;

		private ICommandManager commandManager;

		private IOrdersProvider ordersProvider;

		private IUI ui;

		private ISOConfig soConfig;

		/// <summary>
		/// One ChartUIInfo per registered chart window handle; every loop over charts reads from
		/// here.
		/// </summary>
		private Dictionary<IntPtr, ChartUIInfo> chartInfoByHandle = new Dictionary<IntPtr, ChartUIInfo>();

		private Dictionary<IntPtr, WpfWindowHost> controlByHandle = new Dictionary<IntPtr, WpfWindowHost>();

		/// <summary>
		/// Number of registered charts per instrument: the orders provider is subscribed when the
		/// count goes from 0 to 1 and unsubscribed when it returns to 0. With two EURUSD charts the
		/// count is 2, and removing one keeps the subscription.
		/// </summary>
		private Dictionary<string, int> registeredSymbolCount = new Dictionary<string, int>();

		private DispatcherTimer timer;

		private Tools.ChartImageAnalyzer imageAnalyzer = new Tools.ChartImageAnalyzer();

		private static readonly Logger log = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Keyed by order ticket (Meta4Order.Order), with one entry per chart showing that order;
		/// closed orders leave an empty list under their key rather than removing it.
		/// </summary>
		private Dictionary<int, List<ChartOrderInfo>> chartOrders = new Dictionary<int, List<ChartOrderInfo>>();

		/// <summary>
		/// Guards Start and Stop against repeated calls and decides whether incoming orders get
		/// overlays.
		/// </summary>
		private bool isRunning = false;

		/// <summary>
		/// Ids of commands raised by overlay close buttons; OnCommandResult acts only on ids found
		/// here and removes each one on its first result.
		/// </summary>
		protected HashSet<int> activeCommands = new HashSet<int>();

		/// <summary>
		/// Must run before any other member, since registration, ticks and callbacks all
		/// dereference these fields; charting starts only if enabled in config.
		/// </summary>
		public void Initialize(IWindowManager windowManager, IWindowConfig windowConfig, IInstrumentInfoProvider instrumentProvider, IChartUpdateProvider chartProvider, IOrdersProvider ordersProvider, ICommandManager commandManager, IUI ui, ISOConfig soConfig)
		{
			this.ui = ui;
			this.windowManager = windowManager;
			this.windowConfig = windowConfig;
			this.instrumentProvider = instrumentProvider;
			this.chartProvider = chartProvider;
			this.ordersProvider = ordersProvider;
			this.commandManager = commandManager;
			this.soConfig = soConfig;

			if (windowConfig.ChartingSettings.Enabled)
				Start();
		}

		private void Start()
		{
			// Without this return, a second Start would create another timer and duplicate every
			// overlay.
			if (isRunning) return;
			isRunning = true;

			// A DispatcherTimer raises Tick on the dispatcher of the thread that created it, so
			// ticks run alongside the other UI work on that thread.
			timer = new DispatcherTimer(DispatcherPriority.Background);
			timer.Interval = TimeSpan.FromSeconds(0.33);
			timer.Tick += ChartingTick;
			timer.Start();

			log.Trace("Initialized charting");

			commandManager.Register(this, true);

			// Charts registered while stopped have no overlays yet; they are built here from the
			// orders provider.
			foreach (var chartInfo in chartInfoByHandle.Values)
			{
				OpenChartOrdersForChart(chartInfo.ChartHandle, chartInfo.InstrumentName);
			}
		}

		/// <summary>
		/// Closes every overlay and empties the chartOrders lists, so a later Start rebuilds
		/// them from the orders provider.
		/// </summary>
		private void Stop()
		{
			if (!isRunning) return;
			isRunning = false;

			foreach (var ticketOrders in chartOrders)
			{
				foreach (var chartOrder in ticketOrders.Value)
				{
					CloseChartOrder(chartOrder);
				}
				// The list is cleared after its loop finishes, because changing it during
				// enumeration would throw; the dictionary itself is not modified.
				ticketOrders.Value.Clear();
			}

			if (timer != null)
				timer.Stop();

			// Only the command subscription is dropped; chart and orders-provider subscriptions
			// stay, so registered charts survive a Stop/Start cycle.
			commandManager.Unregister(this);
		}

		public void ConfigUpdated()
		{
			// Disabled stops charting; enabled calls Start, which does nothing if already running,
			// then reapplies styles to every overlay so changed settings show.
			if (!windowConfig.ChartingSettings.Enabled)
				Stop();
			else if (windowConfig.ChartingSettings.Enabled)
			{
				Start();

				log.Debug("Config updated");
				foreach (var ticketOrders in chartOrders)
				{
					foreach (var chartOrder in ticketOrders.Value)
					{
						chartOrder.Position.ReApplyStyles();
					}
				}
			}
		}

		/// <summary>
		/// Boundaries are refreshed before the overlays tick, so each overlay's Tick runs after
		/// this tick's boundary update.
		/// </summary>
		private void ChartingTick(object sender, EventArgs e)
		{
			foreach (var chartInfo in chartInfoByHandle.Values)
			{
				UpdateChartBoundaries(chartInfo);
			}

			foreach (var ordersPair in chartOrders)
			{
				foreach (var order in ordersPair.Value)
				{
					order.Position.Tick();
				}
			}
		}

		private void UpdateChartBoundaries(ChartUIInfo chart)
		{
			var chartHandle = chart.ChartHandle;

			// A single-window chart always takes the analyzer result, while a chart with
			// subwindows ignores a null result and keeps its previous bounds.
			if (chart.WindowCount == 1)
				chart.UpdateChartBoundaries(imageAnalyzer.RefreshChartForSingleWindow(chartHandle));
			else
			{
				var newBounds = imageAnalyzer.RefreshChart(chartHandle);
				if (newBounds != null)
				{
					chart.UpdateChartBoundaries(newBounds);
				}
			}
		}

		public void RegisterChart(IntPtr chartHandle, string instrumentName)
		{
			log.Debug("Registering chart {0:X} to charting manager", chartHandle.ToInt32());
			// A handle that is already registered is logged and ignored, so the symbol count and
			// subscriptions are not incremented twice.
			if (chartInfoByHandle.ContainsKey(chartHandle))
			{
				log.Debug("Chart {0:X} was already registered in charting manager", chartHandle.ToInt32());
				return;
			}

			chartInfoByHandle[chartHandle] = new ChartUIInfo(instrumentName, chartHandle);
			chartProvider.Register(ChartHandle.FromIntPtr(chartHandle), this, true);

			// Seeds price bounds and window count from the provider's current info, so the chart
			// has values before the first change callback; missing values are left to those
			// callbacks.
			var info = chartProvider.GetChartInfo(chartHandle);
			if (info.MinPrice.HasValue && info.MaxPrice.HasValue)
			{
				chartInfoByHandle[chartHandle].UpdatePriceBounds(info.MinPrice.Value, info.MaxPrice.Value);
				log.Debug("Updated chart bounds at registering");
			}
			if (info.WindowCount.HasValue)
			{
				chartInfoByHandle[chartHandle].UpdateWindowCount(info.WindowCount.Value);
			}
			// Runs after the window count is set, because UpdateChartBoundaries picks the analyzer
			// path from WindowCount.
			UpdateChartBoundaries(chartInfoByHandle[chartHandle]);

			if (!registeredSymbolCount.ContainsKey(instrumentName))
				registeredSymbolCount[instrumentName] = 0;

			if (registeredSymbolCount[instrumentName] == 0)
			{
				log.Debug("Registering ordersProvider for " + instrumentName);
				ordersProvider.Register(instrumentName, this, true);
			}

			registeredSymbolCount[instrumentName]++;

			// While stopped, overlays for this chart are created later by Start.
			if(isRunning)
			{ 
				OpenChartOrdersForChart(chartHandle, instrumentName);
			}
		}

		public void UnregisterChart(IntPtr chartHandle)
		{
			log.Debug("Unregistering chart {0:X} from charting manager", chartHandle.ToInt32());
			// An unknown handle is logged and ignored without touching the counts.
			if (!chartInfoByHandle.ContainsKey(chartHandle))
			{
				log.Error("Chart {0:X} was not registered in charting manager", chartHandle.ToInt32());
				return;
			}

			string instrumentName = chartInfoByHandle[chartHandle].InstrumentName;

			chartInfoByHandle.Remove(chartHandle);
			chartProvider.Unregister(ChartHandle.FromIntPtr(chartHandle), this);

			if (!registeredSymbolCount.ContainsKey(instrumentName))
			{
				log.Error("Registered symbol count had no symbol {0}", instrumentName);
			}
			else
			{
				registeredSymbolCount[instrumentName]--;

				// A negative count is clamped to 0, so the orders provider is still unsubscribed
				// below.
				if (registeredSymbolCount[instrumentName] < 0)
				{
					log.Error("Registered symbol count for {0} is < 0", instrumentName);
					registeredSymbolCount[instrumentName] = 0;
				}

				if (registeredSymbolCount[instrumentName] <= 0)
				{
					log.Debug("Unregistering OrdersProvider for " + instrumentName);
					ordersProvider.Unregister(instrumentName, this);
				}
			}

			// Overlays are closed and removed from their per-ticket lists.
			CloseAllChartOrdersForChart(chartHandle);
		}

		/// <summary>
		/// Creates an overlay for each current order of the instrument on this chart; the handle
		/// must already be in chartInfoByHandle, or the indexer throws KeyNotFoundException.
		/// </summary>
		private void OpenChartOrdersForChart(IntPtr chartHandle, string chartInstrumentName)
		{
			var orders = ordersProvider.GetOrders(chartInstrumentName);

			foreach (var order in orders)
			{
				OnNewOrderForChart(order, chartInfoByHandle[chartHandle]);
			}
		}

		private void CloseAllChartOrdersForChart(IntPtr chartHandle)
		{
			foreach (var ticketOrders in chartOrders)
			{
				foreach (var chartOrder in ticketOrders.Value)
				{
					if (chartOrder.Chart.ChartHandle == chartHandle)
					{
						CloseChartOrder(chartOrder);
					}
				}
				// Matching entries are removed only after the inner loop, since removing during
				// enumeration would throw.
				ticketOrders.Value.RemoveAll(o => o.Chart.ChartHandle == chartHandle);
			}
		}

		/// <summary>
		/// Only unregisters from the command manager; overlays, chart and order subscriptions are
		/// left as they are.
		/// </summary>
		public void Dispose()
		{
			commandManager.Unregister(this);
		}

		public void OnCommandResult(CommandResult commandResult)
		{
			var commandId = commandResult.CommandId;

			// Remove returns true only for a recorded id, so results of other commands, or a
			// second result for the same id, are ignored.
			if (activeCommands.Remove(commandId))
			{
				log.Debug("Received command result: " + commandResult);

				// Without instrument info no notification is shown, but the overlays below still
				// receive the result.
				var instrumentInfo = instrumentProvider.TryGetInstrumentInfo(commandResult.InstrumentName);
				if (instrumentInfo != null)
				{
					string shortDescription, longDescription;
					bool success;
					if (commandResult.GetNotificationText(instrumentInfo, out shortDescription, out longDescription, out success))
					{
						ui.Notifications.OrderNotify(commandResult.Ticket, success, shortDescription, longDescription);
					}
				}

				if (chartOrders.ContainsKey(commandResult.Ticket))
				{
					foreach (var chartOrder in chartOrders[commandResult.Ticket])
					{
						chartOrder.Position.OnCommandResult(commandResult);
					}
				}
			}
		}

		/// <summary>
		/// These price, instrument, aggregation and depth callbacks have empty bodies.
		/// </summary>
		public void OnPriceChanged(string instrumentName, decimal bid, decimal ask, decimal spread, decimal marginRequired)
		{
		}

		public void OnInfoChanged(InstrumentInfo info)
		{
		}

		public void OnAggregationChanged(decimal totalPosition, decimal totalPL, decimal totalPLWithCommission, decimal totalPipsPL, decimal totalPipsPLWithCommission, decimal totalAverage, decimal balance)
		{
		}

		public void OnDepthOfMarketChanged(OrderBookPacket orderBook)
		{
		}

		public void OnSubcribedDoMInstrument()
		{
		}

		public void OnUnsuscribedDoMInstrument(bool connectionFailed)
		{
		}

		// IChartSink

		public void OnChartBoundsChanged(ChartHandle chartHandle, decimal minPrice, decimal maxPrice)
		{
			// Bounds for an unregistered handle are logged and dropped.
			log.Debug("Chart bounds changed for {0:X} ({1} - {2})", chartHandle.Handle.ToInt64(), minPrice, maxPrice);
			ChartUIInfo chart = null;
			if (!chartInfoByHandle.TryGetValue((IntPtr)chartHandle, out chart))
			{
				log.Error("Tried to get price offset for chart {0:X} but such chart was not registered", chartHandle.Handle.ToInt64());
				return;
			}
			chart.UpdatePriceBounds(minPrice, maxPrice);
		}

		public void OnChartWindowsChanged(ChartHandle chartHandle, int windowCount)
		{
			log.Debug("OnChartWindowChanged: " + windowCount.ToString());

			ChartUIInfo chart = null;
			if (!chartInfoByHandle.TryGetValue((IntPtr)chartHandle, out chart))
			{
				log.Error("Tried to get price offset for chart {0:X} but such chart was not registered", chartHandle.Handle.ToInt64());
				return;
			}
			// The new count decides which analyzer path the next tick uses.
			chart.UpdateWindowCount(windowCount);
		}

		private void OnNewOrderForChart(Meta4Order order, ChartUIInfo chart)
		{
			// Guards against placing an order on a chart of another instrument.
			if (chart.InstrumentName != order.Symbol)
			{
				log.Error("Invoked OnNewOrderForChart for order " + order + " and chart with symbol " + chart.InstrumentName);
				return;
			}

			log.Debug("Creating chartOrder for order " + order.Order.ToString() + " and chart " + chart.ChartHandle.ToString("X"));
			var chartOrder = ChartOrder.Create(order, instrumentProvider, commandManager, soConfig, windowConfig, windowManager, chart);
			// The per-ticket list is created with the first overlay for that ticket.
			if (!chartOrders.ContainsKey(order.Order))
				chartOrders[order.Order] = new List<ChartOrderInfo>();

			var chartOrderInfo = new ChartOrderInfo(order, chart, chartOrder);

			// Close-command handlers are hooked before the overlay is stored, so every stored
			// overlay is connected.
			InitializeChartOrder(chartOrderInfo);

			chartOrders[order.Order].Add(chartOrderInfo);
		}

		/// <summary>
		/// Adds one overlay per registered chart with the order's symbol; while stopped the order
		/// is skipped, and Start later builds it from the provider.
		/// </summary>
		public void OnNewOrder(Meta4Order order)
		{
			if (!isRunning) return;

			foreach (var kv in this.chartInfoByHandle)
			{
				var chart = kv.Value;

				if (chart.InstrumentName == order.Symbol)
					OnNewOrderForChart(order, chart);
			}
		}

		/// <summary>
		/// Handler for the CloseCommand event of the order, take-profit and stop-loss views;
		/// records the id so its result is accepted later.
		/// </summary>
		private void ViewOrderCommand(int commandId)
		{
			activeCommands.Add(commandId);

			log.Debug("Added commandId " + commandId.ToString() + ". Total #: " + activeCommands.Count.ToString());
		}

		/// <summary>
		/// Looked up by the new order's ticket; every overlay of that ticket gets the new order,
		/// and a ticket with no list is logged.
		/// </summary>
		public void OnModifyOrder(Meta4Order oldOrder, Meta4Order newOrder, bool important)
		{
			if (!chartOrders.ContainsKey(newOrder.Order))
			{
				log.Error("No list for order " + newOrder + ", although order is modified");
				return;
			}

			foreach (var chartOrder in chartOrders[newOrder.Order])
			{
				chartOrder.Position.UpdateOrder(newOrder);
			}
		}

		/// <summary>
		/// Closes every overlay of the ticket and leaves an empty list, so later modify calls for
		/// it find the key but do nothing.
		/// </summary>
		public void OnClosedOrder(Meta4Order order)
		{
			log.Debug("OnClosedOrder has been called");
			if (!chartOrders.ContainsKey(order.Order))
			{
				log.Error("No list for order " + order + ", although order is closing");
				return;
			}

			foreach (var chartOrder in chartOrders[order.Order])
			{
				CloseChartOrder(chartOrder);
			}

			chartOrders[order.Order].Clear();
			log.Debug("-- Close order " + order);
		}

		/// <summary>
		/// Subscribes ViewOrderCommand to the close command of all three views of the overlay.
		/// </summary>
		private void InitializeChartOrder(ChartOrderInfo chartOrder)
		{
			chartOrder.Position.OrderView.CloseCommand += ViewOrderCommand;
			chartOrder.Position.TakeProfitView.CloseCommand += ViewOrderCommand;
			chartOrder.Position.StopLossView.CloseCommand += ViewOrderCommand;
		}

		/// <summary>
		/// Handlers are removed before Close, so a closed overlay's views no longer record command
		/// ids here.
		/// </summary>
		private void CloseChartOrder(ChartOrderInfo chartOrder)
		{
			chartOrder.Position.OrderView.CloseCommand -= ViewOrderCommand;
			chartOrder.Position.TakeProfitView.CloseCommand -= ViewOrderCommand;
			chartOrder.Position.StopLossView.CloseCommand -= ViewOrderCommand;

			chartOrder.Position.Close();
		}

		public void OnOrdersUpdated()
		{
		}
	}
}
