/*
 * Exercises the SmartOrders domain services wired together the way the running plug-in wires them.
 * The services covered are the command queue, the order and instrument providers feeding sinks,
 * the advanced-orders manager running OCO and close-on conditions, configuration persistence, the
 * news client and the live updater. The constructor creates a fresh temporary working directory
 * holding an instruments.config under experts\files, and Dispose restores the old directory and
 * deletes the temporary one. HTTP traffic goes to local HttpListener instances that Serve starts
 * and Dispose closes. Each test first clears the synchronization context, so sink callbacks run
 * inline on the test thread and the recorded events can be checked right after each call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Threading;
using System.Xml.Linq;
using DoM.ProxyBridge.Data;
using SmartOrders.CommandResults;
using SmartOrders.Config;
using SmartOrders.Data;
using SmartOrders.Domain;
using SmartOrders.Domain.Helpers;
using SmartOrders.Enums;
using SmartOrders.MT4;
using SmartOrders.Orders;
using Xunit;

namespace SmartOrders.Tests
{
    /// <summary>
    /// The SmartOrders.Domain services as Ioc builds them and WindowManager joins them. Tests that need the
    /// working directory (experts\files) share one collection.
    /// </summary>
    [Collection("CurrentDirectory")]
    public class DomainTests : IDisposable
    {
        /// <summary>
        /// Captured when the instance is built, before the constructor moves to the temporary
        /// directory, so Dispose can put it back.
        /// </summary>
        private readonly string oldDirectory = Environment.CurrentDirectory;
        /// <summary>
        /// Every listener that Serve starts is added here, so Dispose can close each one and end
        /// its serving thread.
        /// </summary>
        private readonly List<HttpListener> servers = new List<HttpListener>();

        public DomainTests()
        {
            // The instrument list address is fixed in SOConfig; a proxy on 127.0.0.1 that refuses
            // every connection keeps it from leaving this machine (loopback addresses bypass it).
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:9", true);
            // A random folder under the temp path becomes the working directory. Config classes
            // resolve their files from it (see FilePath), so every read and write stays inside
            // this folder.
            Environment.CurrentDirectory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            // Creates experts\files first, since WriteAllText does not create missing folders.
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath("instruments.config")));
            // A single instrument, EURUSD, shown with Million as its DoM volume.
            // SettingsAreSavedAndLoadedBack reads this file as the instrument list because the
            // download cannot reach its server.
            File.WriteAllText(FilePath("instruments.config"), "<config><instrumentSettings><instrument name='EURUSD' instrumentGroup='Forex' baseCurrency='EUR' pipPosition='4' displayDoMVolume='Million' multiplier='1' deposit='0.01' commissionRate='0' minimumQuantity='1' minCommission='0' minCommissionMaxVolume='0'/></instrumentSettings></config>");
        }

        public void Dispose()
        {
            // Closing a listener makes its blocked GetContext call throw. The serving loop catches
            // that, sees IsListening is false and ends.
            servers.ForEach(s => s.Close());
            var dir = Environment.CurrentDirectory;
            // Switching back first means the tree removed by the recursive Delete is no longer the
            // process's working directory.
            Environment.CurrentDirectory = oldDirectory;
            Directory.Delete(dir, true);
        }

        // Sinks registered with the synchronization context are then called inline, as on the
        // terminal's thread (xunit installs its own context after the constructor).
        private static void Inline() => SynchronizationContext.SetSynchronizationContext(null);

        // The same path the config classes build.
        private static string FilePath(string name) => Path.Combine(Environment.CurrentDirectory, "experts\\files\\" + name);

        /// <summary>
        /// Builds a 0.1-lot EURUSD order at 1.1 with the given ticket and type. Only the stop loss
        /// and the profit can vary, which is enough for the providers to report a modification or
        /// for close-on-result to see a new result.
        /// </summary>
        private static Meta4Order Order(int ticket, OrderCommand type, decimal sl = 0m, decimal profit = 0m) =>
            new Meta4Order("EURUSD", ticket, type, 0.1m, 1.1m, sl, 0m, 1.1m, profit, 0, 0m, 0m, DateTime.MinValue);

        private string Serve(Func<HttpListenerContext, object> answer)
        {
            // Binding to port 0 lets the operating system choose a free port. The port is read
            // from the endpoint and then released so HttpListener can claim it under that prefix.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var prefix = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
            probe.Stop();
            var http = new HttpListener();
            http.Prefixes.Add(prefix);
            http.Start();
            servers.Add(http);
            // A background thread serving one request at a time; being a background thread, it
            // never keeps the test process alive.
            new Thread(() =>
            {
                while (http.IsListening)
                    try
                    {
                        // Blocks until a request arrives. After Dispose closes the listener this
                        // call throws, the empty catch absorbs it, and the while condition then
                        // stops the loop.
                        var context = http.GetContext();
                        var reply = answer(context);
                        // A zip package is returned as byte[] and written as is; any other answer
                        // is treated as a string and encoded as UTF-8.
                        var bytes = reply as byte[] ?? Encoding.UTF8.GetBytes((string)reply);
                        context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                        // Closing the response completes it, so the client's read of the body
                        // finishes.
                        context.Response.Close();
                    }
                    catch { }
            }) { IsBackground = true }.Start();
            return prefix;
        }

        /// <summary>
        /// Records each order, instrument and command callback as a short string, so a test can
        /// compare the whole sequence of notifications in one assertion. Depth-of-market and
        /// subscription callbacks record nothing.
        /// </summary>
        private class Sink : IOrderSink, IInstrumentSink, ICommandSink
        {
            public readonly List<string> Events = new List<string>();
            public void OnNewOrder(Meta4Order o) => Events.Add("new " + o.Order);
            /// <summary>
            /// Records only the new order's ticket and the importance flag. A stop loss change
            /// arrives with the flag set to true, as
            /// OrdersProviderReportsNewModifiedAndClosedOrders shows.
            /// </summary>
            public void OnModifyOrder(Meta4Order o, Meta4Order n, bool important) => Events.Add($"modify {n.Order} {important}");
            public void OnClosedOrder(Meta4Order o) => Events.Add("closed " + o.Order);
            public void OnOrdersUpdated() => Events.Add("updated");
            public void OnPriceChanged(string name, decimal bid, decimal ask, decimal spread, decimal margin) => Events.Add($"price {name} {bid} {ask}");
            public void OnInfoChanged(InstrumentInfo info) => Events.Add($"info {info.InstrumentName} {info.Digits}");
            public void OnAggregationChanged(decimal position, decimal pl, decimal plc, decimal pips, decimal pipsc, decimal average, decimal balance) => Events.Add($"aggregation {position} {balance}");
            public void OnDepthOfMarketChanged(OrderBookPacket orderBook) { }
            public void OnSubcribedDoMInstrument() { }
            public void OnUnsuscribedDoMInstrument(bool connectionFailed) { }
            public void OnCommandResult(CommandResult r) => Events.Add($"result {r.CommandId} {r.Type} {r.Ticket}");
        }

        [Fact]
        public void CommandQueueHandsCommandsToTheTerminalAndResultsToTheSinks()
        {
            Inline();
            var commands = new CommandManager();
            var sink = new Sink();
            commands.Register(sink, true);

            // Each queueing method returns the next command id, starting at 1, whatever the
            // command type, so these nine calls yield 1 to 9. The GBPUSD send and close pass a
            // trailing true, and only the lookups with (null, true) return them.
            var ids = new[]
            {
                commands.OrderSend("EURUSD", OrderCommand.Buy, 0.1m, 1.1m, 3, 0m, 0m, SlTpUnit.Pips, "c", 1, DateTime.MinValue),
                commands.CloseOrder(7, "EURUSD"),
                commands.ModifyOrder(18, "EURUSD", 1.1m, 1.0m, 1.2m),
                commands.CloseAll(), commands.DeleteAll(), commands.CloseAllForInstrument("EURUSD"), commands.DeleteAllForInstrument("EURUSD"),
                commands.OrderSend("GBPUSD", OrderCommand.SellLimit, 1m, 1.3m, 0, 1.31m, 1.2m, SlTpUnit.Absolute, null, 2, DateTime.MinValue, true),
                commands.CloseOrder(9, "GBPUSD", true),
            };
            Assert.Equal(Enumerable.Range(1, 9), ids);

            // An order send waits while a close for the same instrument (or orphan) is queued.
            Assert.Null(commands.TryGetOrderSendCommand("EURUSD"));
            // Orphan send 8 is held back the same way, here by orphan close 9.
            Assert.Null(commands.TryGetOrderSendCommand(null, true));
            // Taking the close out of the queue releases the send behind it: after close 7 is
            // taken, send 1 comes out, and after orphan close 9 is taken, orphan send 8 comes out.
            Assert.Equal(7, commands.TryGetCloseOrderCommand("EURUSD").Order);
            Assert.Equal(9, commands.TryGetCloseOrderCommand(null, true).Order);
            var send = commands.TryGetOrderSendCommand("EURUSD");
            Assert.Equal(("EURUSD", 1), (send.InstrumentName, send.CommandId));
            Assert.Equal(8, commands.TryGetOrderSendCommand(null, true).CommandId);
            // The modify command is looked up by instrument and carries ticket 18.
            Assert.Equal(18, commands.TryGetModifyOrderCommand("EURUSD").Order);
            // Each bulk command has its own lookup, and they return ids 4 to 7. The second
            // close-all lookup returns null, so each queued command is handed out once.
            Assert.Equal(new[] { 4, 5, 6, 7 }, new[] { commands.TryGetCloseAllCommand().CommandId, commands.TryGetDeleteAllCommand().CommandId,
                commands.TryGetCloseAllForInstrumentCommand().CommandId, commands.TryGetDeleteAllForInstrumentCommand().CommandId });
            Assert.Null(commands.TryGetCloseAllCommand());

            // The result for command 1 with ticket 101 reaches the registered sink as one result
            // event, carrying the id, the type and the ticket.
            commands.ReportOrderResult(1, CommandOrderResultType.OpenMarket, "EURUSD", CommandOrderResult.OK, "", 101, new double[16]);
            Assert.Equal(new[] { "result 1 OpenMarket 101" }, sink.Events);
        }

        [Fact]
        public void OrdersProviderReportsNewModifiedAndClosedOrders()
        {
            Inline();
            var orders = new OrdersProvider();
            var sink = new Sink();
            orders.RegisterAll(sink, true);

            // The first snapshot lists tickets 3 and 1, yet the events show new 1 before new 3.
            // UpdateFinished then adds the updated event.
            orders.UpdateOrders("EURUSD", new[] { Order(3, OrderCommand.Buy), Order(1, OrderCommand.BuyLimit) });
            orders.UpdateFinished();
            // The second snapshot drops ticket 1, moves ticket 3's stop loss to 1.05 and adds
            // ticket 4. The provider reports closed 1, then modify 3 marked important, then new 4,
            // and UpdateFinished adds updated.
            orders.UpdateOrders("EURUSD", new[] { Order(4, OrderCommand.Sell), Order(3, OrderCommand.Buy, sl: 1.05m) });
            orders.UpdateFinished();

            Assert.Equal(new[] { "new 1", "new 3", "updated", "closed 1", "modify 3 True", "new 4", "updated" }, sink.Events);
            // GetOrders holds only the latest snapshot. The test sorts the tickets rather than
            // rely on the order it returns them in.
            Assert.Equal(new[] { 3, 4 }, orders.GetOrders().Select(o => o.Order).OrderBy(o => o));
        }

        [Fact]
        public void InstrumentFeedReachesSinksAndQuoteAggregator()
        {
            Inline();
            var instruments = new InstrumentInfoProvider();
            var quotes = new QuoteAggregator(instruments);
            // Initialized before any price arrives, as AdvancedOrders does too.
            quotes.Initialize();
            var sink = new Sink();
            // The sink is registered for EURUSD only, so the GBPUSD price below reaches the
            // aggregator but adds no event here.
            instruments.Register("EURUSD", sink, true);

            instruments.UpdateInfo("EURUSD", 5, 0.00001m, 100000m, 1.09m, 1.11m, 1m, 0m, 0m, 1000m, 0.01m);
            instruments.UpdatePrice("EURUSD", 1.1000m, 1.1002m, 2m, 1000m);
            instruments.UpdatePrice("GBPUSD", 1.3000m, 1.3003m, 3m, 1000m);
            instruments.UpdateAggregation("EURUSD", 0.1m, 5m, 4m, 10m, 9m, 1.1m, 1000m);
            // A heartbeat of 1 is what the IsExpertsEnabled assertion at the end checks.
            instruments.UpdateHeartbeat(1);

            // Info, price and aggregation each produce one event, in the order they were sent.
            // Decimal formatting keeps the scale, so the bid prints as 1.1000.
            Assert.Equal(new[] { "info EURUSD 5", "price EURUSD 1.1000 1.1002", "aggregation 0.1 1000" }, sink.Events);
            Assert.Equal((1.3000m, 1.3003m), (quotes.TryGetQuote("GBPUSD").Bid, quotes.TryGetQuote("GBPUSD").Ask));
            // An instrument that never received a price has no quote.
            Assert.Null(quotes.TryGetQuote("USDJPY"));
            Assert.True(instruments.IsExpertsEnabled);
        }

        /// <summary>
        /// Builds the advanced-orders stack: the manager reads the orders and instrument providers
        /// and writes into the command queue, with helpers attached through HelperFactory. Saved
        /// orders are loaded for account 42, and then EURUSD receives its info and a 1.1000/1.1002
        /// quote, so a new order can take its prices from the market.
        /// </summary>
        private (CommandManager, OrdersProvider, InstrumentInfoProvider, AdvancedOrdersManager) AdvancedOrders()
        {
            // As Ioc builds the services and WindowManager starts them; the UI part (toasts and
            // charts) is WPF and cannot load here.
            var commands = new CommandManager();
            var orders = new OrdersProvider();
            var instruments = new InstrumentInfoProvider();
            var quotes = new QuoteAggregator(instruments);
            // Both arguments of Domain.UI are null, which leaves out the toasts and charts.
            var manager = new AdvancedOrdersManager(orders, instruments, commands, new Domain.UI(null, null), quotes, new AdvancedOrdersConfig());
            // The aggregator is initialized after the manager is built and before the helpers are
            // registered and the manager is initialized, matching the order the services are
            // started in.
            quotes.Initialize();
            new HelperFactory(commands, orders, instruments, quotes).RegisterHelpers(manager);
            manager.Initialize();
            manager.LoadOrders(42, true);
            // Info and prices arrive last, after the manager is running, so they go through the
            // same notifications a live terminal would send.
            instruments.UpdateInfo("EURUSD", 5, 0.00001m, 100000m, 1.09m, 1.11m, 1m, 0m, 0m, 1000m, 0.01m);
            instruments.UpdatePrice("EURUSD", 1.1000m, 1.1002m, 2m, 1000m);
            return (commands, orders, instruments, manager);
        }

        [Fact]
        public void OcoPlacesTwoPendingOrdersAndCancelsTheOtherWhenOneFills()
        {
            Inline();
            var (commands, orders, _, manager) = AdvancedOrders();
            // An empty first snapshot, so later snapshots are compared against no open orders.
            orders.UpdateOrders("EURUSD", new Meta4Order[0]);
            orders.UpdateFinished();

            // A fresh OCO takes both legs from the current quote: the first leg from the ask,
            // 1.1002, and the second from the bid, 1.1000.
            var oco = (OCO)manager.MakeOrder(new OcoParameters("EURUSD"));
            Assert.Equal((1.1002m, 1.1000m), (oco.FirstOrder.OpenPrice, oco.SecondOrder.OpenPrice));
            // Setting the first leg below the market and the second above it (1.0950 and 1.1050)
            // makes the queued sends a buy limit and a sell limit.
            oco.FirstOrder.OpenPrice = 1.0950m;
            oco.SecondOrder.OpenPrice = 1.1050m;
            manager.SetOrders(new List<AdvancedOrder> { oco });
            manager.ActivateOrder(oco);

            // Both legs are queued as orphan sends, first leg first.
            var buy = commands.TryGetOrderSendCommand(null, true);
            var sell = commands.TryGetOrderSendCommand(null, true);
            Assert.Equal((OrderCommand.BuyLimit, OrderCommand.SellLimit, 938475520), (buy.Command, sell.Command, sell.MagicNumber));
            var result = new double[16];
            // Reporting both opens as successful, with tickets 101 and 102, binds the legs to
            // those tickets and leaves the OCO running.
            commands.ReportOrderResult(buy.CommandId, CommandOrderResultType.OpenPending, "EURUSD", CommandOrderResult.OK, "", 101, result);
            commands.ReportOrderResult(sell.CommandId, CommandOrderResultType.OpenPending, "EURUSD", CommandOrderResult.OK, "", 102, result);
            Assert.True(oco.IsRunning);

            // While both tickets are still pending orders, nothing is closed.
            orders.UpdateOrders("EURUSD", new[] { Order(101, OrderCommand.BuyLimit), Order(102, OrderCommand.SellLimit) });
            orders.UpdateFinished();
            Assert.Null(commands.TryGetCloseOrderCommand(null, true));
            // Ticket 101 turning into a Buy means the first leg filled. The OCO queues a close for
            // the other leg's ticket, 102, already on UpdateOrders, without waiting for
            // UpdateFinished.
            orders.UpdateOrders("EURUSD", new[] { Order(101, OrderCommand.Buy), Order(102, OrderCommand.SellLimit) });
            Assert.Equal(102, commands.TryGetCloseOrderCommand(null, true).Order);
        }

        [Fact]
        public void CloseOnEquityAndOnResultCloseWhenTheAmountIsReached()
        {
            Inline();
            var (commands, orders, instruments, manager) = AdvancedOrders();
            // Ticket 7 is 10 in profit, and the aggregation reports a profit of 10 on a balance of
            // 1000. A new CloseOnEquity order proposes 1010 as its amount.
            orders.UpdateOrders("EURUSD", new[] { Order(7, OrderCommand.Buy, profit: 10m) });
            orders.UpdateFinished();
            instruments.UpdateAggregation("EURUSD", 0.1m, 10m, 10m, 1m, 1m, 1.1m, 1000m);

            var onEquity = (CloseOnParamOrder)manager.MakeOrder(new AdvancedOrderParameters(AdvancedOrderType.CloseOnEquity));
            Assert.Equal(1010m, onEquity.CloseAmount);
            // The panel's view model writes its values into the made order (CloseOnParamConverter).
            // A start whose condition already holds is refused with a warning to the open window.
            var messages = new Observer();
            manager.Subscribe(messages);
            // A target of 1000 with GreaterEqual already holds at an equity of 1010, so the
            // activation is refused.
            onEquity.DeepCopyFrom(new CloseOnParamOrder(AdvancedOrderType.CloseOnEquity, null, 1000m, OrderCondition.GreaterEqual, true, false, false, null) { ID = 1 });
            manager.SetOrders(new List<AdvancedOrder> { onEquity });
            manager.ActivateOrder(onEquity);
            // The refusal publishes exactly one window message.
            var refused = messages.Received.OfType<Messages.WindowMessage>().Single();
            Assert.Equal((false, NotifyIcon.Warning, false), (onEquity.IsRunning, refused.NotifyIcon, refused.Successful));
            // Raising the target to 1100 puts it 90 above the current equity of 1010.
            onEquity.DeepCopyFrom(new CloseOnParamOrder(AdvancedOrderType.CloseOnEquity, null, 1100m, OrderCondition.GreaterEqual, true, false, false, null) { ID = 1 });
            var onResult = (CloseOnParamOrder)manager.MakeOrder(new AdvancedOrderParameters(AdvancedOrderType.CloseOnResult));
            // CloseOnResult on ticket 7 is due once that ticket's result is -50 or lower.
            onResult.DeepCopyFrom(new CloseOnParamOrder(AdvancedOrderType.CloseOnResult, null, -50m, OrderCondition.LesserEqual, false, false, false,
                new List<Meta4Order> { Order(7, OrderCommand.Buy) }) { ID = 2 });
            manager.SetOrders(new List<AdvancedOrder> { onEquity, onResult });
            manager.ActivateOrder(onEquity);
            manager.ActivateOrder(onResult);
            Assert.True(onEquity.IsRunning && onResult.IsRunning);

            // A balance of 1080 plus a profit of 10 is 1090, still under 1100, so no close-all is
            // queued.
            instruments.UpdateAggregation("EURUSD", 0.1m, 10m, 10m, 1m, 1m, 1.1m, 1080m);
            Assert.Null(commands.TryGetCloseAllCommand());
            // A balance of 1090 plus 10 reaches 1100, which meets GreaterEqual. The order queues
            // both a close-all and a delete-all.
            instruments.UpdateAggregation("EURUSD", 0.1m, 10m, 10m, 1m, 1m, 1.1m, 1090m);
            Assert.NotNull(commands.TryGetCloseAllCommand());
            Assert.NotNull(commands.TryGetDeleteAllCommand());

            // A profit of -49 stays above -50, so no close is queued for ticket 7.
            orders.UpdateOrders("EURUSD", new[] { Order(7, OrderCommand.Buy, profit: -49m) });
            orders.UpdateFinished();
            instruments.UpdateAggregation("EURUSD", 0.1m, -49m, -49m, 1m, 1m, 1.1m, 1000m);
            Assert.Null(commands.TryGetCloseOrderCommand("EURUSD"));
            // A profit of -50 meets LesserEqual. A close for ticket 7 is queued, and neither order
            // is running afterwards.
            orders.UpdateOrders("EURUSD", new[] { Order(7, OrderCommand.Buy, profit: -50m) });
            orders.UpdateFinished();
            instruments.UpdateAggregation("EURUSD", 0.1m, -50m, -50m, 1m, 1m, 1.1m, 1000m);
            var close = commands.TryGetCloseOrderCommand("EURUSD");
            Assert.Equal(7, close.Order);
            Assert.False(onEquity.IsRunning || onResult.IsRunning);
            // A ticket that fails to close still ends the run, with a summary that counts the error.
            commands.ReportOrderResult(close.CommandId, CommandOrderResultType.CloseSingle, "EURUSD", CommandOrderResult.Error, "", 7, new double[16]);
            // The last window message is the summary. Its caption is compared as shown, and it
            // carries a warning icon because the close of ticket 7 was reported as an error.
            var summary = messages.Received.OfType<Messages.WindowMessage>().Last();
            Assert.Equal(("Podsumowanie", NotifyIcon.Warning), (summary.Caption, summary.NotifyIcon));

            // A close-all order is started whatever tickets it still lists.
            var closeAllMarket = (CloseOnParamOrder)manager.MakeOrder(new AdvancedOrderParameters(AdvancedOrderType.CloseOnResult));
            // Ticket 99 is not among the open orders, yet the order with this flag set still
            // starts.
            closeAllMarket.DeepCopyFrom(new CloseOnParamOrder(AdvancedOrderType.CloseOnResult, null, -500m, OrderCondition.LesserEqual, false, true, false,
                new List<Meta4Order> { Order(99, OrderCommand.Buy) }) { ID = 3 });
            manager.SetOrders(new List<AdvancedOrder> { closeAllMarket });
            manager.ActivateOrder(closeAllMarket);
            Assert.True(closeAllMarket.IsRunning);
        }

        /// <summary>
        /// Collects every message the manager publishes to its subscribers; errors and completion
        /// are ignored.
        /// </summary>
        private class Observer : IObserver<Messages.Message>
        {
            public readonly List<Messages.Message> Received = new List<Messages.Message>();
            public void OnNext(Messages.Message value) => Received.Add(value);
            public void OnError(Exception error) { }
            public void OnCompleted() { }
        }

        [Fact]
        public void CloseOnTimeClosesWhenTheManagersTimerPassesTheTime()
        {
            Inline();
            var (commands, orders, _, manager) = AdvancedOrders();
            orders.UpdateOrders("EURUSD", new Meta4Order[0]);
            orders.UpdateFinished();
            var order = (CloseOnParamOrder)manager.MakeOrder(new AdvancedOrderParameters(AdvancedOrderType.CloseOnTime));
            // The close time is 2.5 seconds from now, between the first and second pumps below.
            order.DeepCopyFrom(new CloseOnParamOrder(AdvancedOrderType.CloseOnTime, DateTime.Now.AddSeconds(2.5), null, null, false, false, true, null) { ID = 1 });
            manager.SetOrders(new List<AdvancedOrder> { order });
            manager.ActivateOrder(order);

            // The manager's one-second DispatcherTimer runs while this thread pumps its dispatcher.
            void Pump(double seconds)
            {
                // PushFrame runs this thread's dispatcher loop until the frame's Continue is
                // cleared. The stop timer clears it after the given number of seconds, and the
                // manager's own timer ticks inside that same loop.
                var frame = new DispatcherFrame();
                var stop = new DispatcherTimer { Interval = TimeSpan.FromSeconds(seconds) };
                stop.Tick += (s, e) => { stop.Stop(); frame.Continue = false; };
                stop.Start();
                Dispatcher.PushFrame(frame);
            }
            // After about 1 second the close time is still ahead, so no delete-all is queued.
            Pump(1);
            Assert.Null(commands.TryGetDeleteAllCommand());
            // By about 3.6 seconds in total the time has passed. With this order's flags only a
            // delete-all is queued, not a close-all.
            Pump(2.6);
            Assert.NotNull(commands.TryGetDeleteAllCommand());
            Assert.Null(commands.TryGetCloseAllCommand());
        }

        [Fact]
        public void SettingsAreSavedAndLoadedBack()
        {
            Inline();
            // The download cannot happen here, so the instrument list comes from instruments.config.
            var so = new SOConfig();
            Assert.Equal(DisplayDoMVolume.Million, so.InstrumentsSettings["EURUSD"].DisplayDoMVolume);
            // A new random customer guid, so the comparison after loading can only pass if the
            // value was actually saved.
            so.CustomerGuid = Guid.NewGuid();
            so.NewsSettings = new NewsSettings("http://127.0.0.1:1/api/News/", NewsChannelType.Training);
            // Save writes under experts\files in the temporary directory, and a second instance
            // reads the values back through Reload.
            so.Save();
            var soLoaded = new SOConfig();
            soLoaded.Reload();
            Assert.Equal((so.CustomerGuid, "http://127.0.0.1:1/api/News/", NewsChannelType.Training), (soLoaded.CustomerGuid, soLoaded.NewsSettings.NewsInfoUri, soLoaded.NewsSettings.Channels));
            // The loaded instrument list holds just the EURUSD entry from instruments.config.
            Assert.Equal(new[] { "EURUSD" }, soLoaded.InstrumentsSettings.Keys);

            // No Save is called on WindowConfig: assigning its properties is enough for a fresh
            // instance to read them back after Reload.
            var window = new WindowConfig();
            window.OrderSettings = new OrderSettings(false, true, SlTpUnit.Absolute, PLUnit.PipsPerDeciLot, true, HedgeClosePriority.OldestFirst, true,
                CloseType.DeleteAllPending, new NotificationSettings(true, WindowLocationID.UpperLeft), new System.Collections.ObjectModel.ObservableCollection<decimal> { 0.2m });
            // A panel moved on a scaled screen has a fractional position.
            window.WindowPositions = new Dictionary<string, List<System.Windows.Point>> { ["EURUSD"] = new List<System.Windows.Point> { new System.Windows.Point(10.5, 20.25) } };
            var windowLoaded = new WindowConfig();
            windowLoaded.Reload();
            var s = windowLoaded.OrderSettings;
            Assert.Equal((false, SlTpUnit.Absolute, PLUnit.PipsPerDeciLot, HedgeClosePriority.OldestFirst, CloseType.DeleteAllPending, WindowLocationID.UpperLeft, 0.2m),
                (s.ConfirmOrders, s.SlTpUnit, s.PLUnit, s.HedgeClosePriority, s.CloseAction, s.NotificationSettings.WindowLocation, s.OrderSizes.Single()));
            // The fractional coordinates 10.5 and 20.25 come back unchanged.
            Assert.Equal(new System.Windows.Point(10.5, 20.25), windowLoaded.WindowPositions["EURUSD"].Single());

            var advanced = new AdvancedOrdersConfig();
            // SaveOrders follows a load for account 42, and the later instance reads the list back
            // by loading the same account.
            advanced.LoadOrders(42, false);
            // The two legs are ticket 101, a long limit at 1.09, and ticket 102, a short limit at
            // 1.11.
            var oco = new OCO(new OrderData("EURUSD", 101, 0.1m, 1.09m, 0m, 0m, PositionType.Long, PendingType.Limit),
                new OrderData("EURUSD", 102, 0.1m, 1.11m, 0m, 0m, PositionType.Short, PendingType.Limit)) { ID = 1, OrderName = "oco", IsRunning = true };
            var time = new CloseOnParamOrder(AdvancedOrderType.CloseOnTime, new DateTime(2030, 1, 1), null, null, true, false, false, null) { ID = 2, OrderName = "time" };
            var result = new CloseOnParamOrder(AdvancedOrderType.CloseOnResult, null, -50m, OrderCondition.LesserEqual, false, false, false, new List<Meta4Order> { Order(7, OrderCommand.Buy) }) { ID = 3, OrderName = "pnl" };
            advanced.SaveOrders(new List<AdvancedOrder> { oco, time, result });
            var advancedLoaded = new AdvancedOrdersConfig();
            advancedLoaded.LoadOrders(42, false);
            var loaded = advancedLoaded.GetOrders();
            // The three types come back in the order they were saved. The OCO's second leg ticket,
            // the close time and the listed ticket 7 also survive the round trip.
            Assert.Equal(new[] { AdvancedOrderType.OneCancelsTheOther, AdvancedOrderType.CloseOnTime, AdvancedOrderType.CloseOnResult }, loaded.Select(o => o.AdvancedOrderType).ToArray());
            Assert.Equal((102, new DateTime(2030, 1, 1), 7), (((OCO)loaded[0]).SecondOrder.ID, ((CloseOnParamOrder)loaded[1]).CloseTime.Value, ((CloseOnParamOrder)loaded[2]).OrdersToClose.Single().Order));
        }

        [Fact]
        public void NewsServiceTalksToTheNewsServerAndLoaderChecksTheSchema()
        {
            Inline();
            // One news set with id 5. Its title embeds a link in the #@text##uri@# form, which the
            // loader splits into the text before it, the link and the text after it.
            const string xml = "<newsSets><newsSet id='5' date='2024-01-02' title='T' priority='1' width='300' height='200'><news><title>See #@here##http://127.0.0.1/a@# now</title>" +
                "<description>D</description><multimedia><mediaItem uri='http://127.0.0.1/a.png' type='picture' width='10' height='5'/></multimedia></news></newsSet></newsSets>";
            var requests = new List<string>();
            var uri = Serve(c =>
            {
                // A PUT carries its base64 payload in the body; other methods carry it after the
                // first '=' in the URL.
                var raw = c.Request.HttpMethod == "PUT" ? new StreamReader(c.Request.InputStream).ReadToEnd() : c.Request.RawUrl.Substring(c.Request.RawUrl.IndexOf('=') + 1);
                // Each request is logged as its method, the guid cookie and the decoded payload.
                // The lock is there because the server thread adds entries while the test thread
                // reads the count.
                lock (requests) requests.Add(c.Request.HttpMethod + " " + c.Request.Cookies["guid"].Value + " " + Encoding.UTF8.GetString(Convert.FromBase64String(raw)));
                // DELETE is answered with true, and every other request with the news XML.
                return c.Request.HttpMethod == "DELETE" ? "true" : xml;
            }) + "api/News/";
            var so = new SOConfig { NewsSettings = new NewsSettings(uri, NewsChannelType.MacroAnalysis) };
            // Login 42 on a demo account, which shows up as login=42&isDemo=True in every payload.
            var news = new NewsService(so) { AccountSettings = new AccountSettings(42, true) };

            // DownloadNews builds its query on the UI dispatcher (Dispatcher.Invoke(Action, priority),
            // which Mono's WindowsBase lacks) and then reads the answer as GetStoredNews does.
            var downloaded = news.GetStoredNews(0, 10).Single();
            Assert.Equal((5, "T", 300), (downloaded.Id, downloaded.Title, downloaded.Width));
            var title = downloaded.NewsSet.Single().Title.ToList();
            Assert.Equal(("See ", "http://127.0.0.1/a", " now"), (title[0], ((ILink)title[1]).NavigateUri, title[2]));
            Assert.Equal(MediaType.Picture, downloaded.NewsSet.Single().MediaCollection.Single().Type);
            news.StoreNews(5);
            // The ids are sent comma-joined as 3,7, and the server's true answer becomes the
            // return value.
            Assert.True(news.DeleteStoredNews(new[] { 3, 7 }));
            // Waits up to five seconds, 50 rounds of 100 ms, for all three requests to be logged.
            for (int i = 0; i < 50 && requests.Count < 3; i++) Thread.Sleep(100);

            var zero = Guid.Empty.ToString();
            var expected = new[] { $"GET {zero} login=42&isDemo=True&firstNews=0&newsCount=10", $"DELETE {zero} login=42&isDemo=True&newsIdsToDelete=3,7",
                $"PUT {zero} login=42&isDemo=True&newsId=5" };
            // Both lists are sorted, so the order in which the requests arrive does not matter.
            Assert.Equal(expected.OrderBy(r => r), requests.OrderBy(r => r));
            // An id that is not a number fails schema validation with an exception of exactly type
            // Exception.
            Assert.Throws<Exception>(() => NewsLoader.ValidateDocument(XDocument.Parse("<newsSets><newsSet id='x'/></newsSets>")));
        }

        [Fact]
        public void LiveUpdaterDownloadsANewerPackageAndPackageManagerExtractsTheUpdater()
        {
            Inline();
            var package = Path.Combine(Environment.CurrentDirectory, "p.zip");
            // The package holds a PackageInfo.xml naming SmartUpdate.exe as the updater and a.txt
            // as a file to add, the two files themselves, and a bare directory entry, dir/.
            using (var zip = new ZipArchive(File.Create(package), ZipArchiveMode.Create))
            {
                using (var w = new StreamWriter(zip.CreateEntry("PackageInfo.xml").Open()))
                    w.Write("<package><smartUpdate name='SmartUpdate.exe' action='Add' relativePath=''/><files><file name='a.txt' relativePath='' action='Add'/></files></package>");
                using (var w = new StreamWriter(zip.CreateEntry("SmartUpdate.exe").Open())) w.Write("exe");
                zip.CreateEntry("dir/");
                using (var w = new StreamWriter(zip.CreateEntry("a.txt").Open())) w.Write("a");
            }
            var server = Serve(c => c.Request.Url.AbsolutePath == "/UpdateInfo.xml"
                ? $"<config><package version600='1.2.3.4' uri='http://127.0.0.1:{c.Request.Url.Port}/p.zip'/></config>" : (object)File.ReadAllBytes(package));
            // LiveUpdater takes the update info address from smartorders.config under
            // experts\files in the temporary directory.
            File.WriteAllText(FilePath("smartorders.config"), $"<config version='9'><liveUpdate updateInfoUri='{server}UpdateInfo.xml'/></config>");
            var so = new SOConfig();
            so.Reload();

            var downloadDir = Directory.CreateDirectory("download").FullName;
            string downloaded = null;
            // The advertised package is downloaded into downloadDir and its path passed to the
            // callback, whose Success becomes the result. The saved file must match the zip byte
            // for byte.
            Assert.Equal(UpdateResult.Success, new LiveUpdater(so).Update(path => { downloaded = path; return UpdateResult.Success; }, downloadDir));
            Assert.Equal(File.ReadAllBytes(package), File.ReadAllBytes(downloaded));

            var root = Directory.CreateDirectory("root").FullName;
            var manager = new PackageManager(downloaded, root, root);
            // ExtractUpdateFile writes only the updater named in the package info. The static
            // Extract afterwards unpacks the listed files, a.txt among them.
            Assert.True(manager.ExtractUpdateFile(manager.GetPackageInfo()));
            Assert.Equal("exe", File.ReadAllText(Path.Combine(root, "SmartUpdate.exe")));
            Assert.True(PackageManager.Extract(downloaded, root));
            Assert.Equal("a", File.ReadAllText(Path.Combine(root, "a.txt")));
        }
    }
}
