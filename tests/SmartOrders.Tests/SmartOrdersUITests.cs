/*
 * Tests the calculator, settings, order-executor and sorter parts of the UI layer. Each part is
 * built over interfaces answered by a RealProxy that records every call as text. The calculator
 * tests work out contract value, commission, margin and spreads from a fixed quote table and
 * compare each figure with a hand-worked product. The executor tests read the recorded CloseOrder
 * and OrderSend calls to see how a new order is netted against opposite ones. Settings and size
 * changes travel through the default WeakReferenceMessenger, so tests unregister their recipients
 * afterwards.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using CommunityToolkit.Mvvm.Messaging;
using SmartOrders.Config;
using SmartOrders.Data;
using SmartOrders.MT4;
using SmartOrders.UI.Messages;
using SmartOrders.UI.Model;
using SmartOrders.UI.Sorters;
using SmartOrders.UI.ViewModels;
using Xunit;

namespace SmartOrders.Tests
{
    public class SmartOrdersUITests
    {
        // Stand-in for any interface: every call is logged as "Name(args)" and answered by a function.
        private class Fake<T> : RealProxy
        {
            /// <summary>
            /// Takes each call's method name and arguments and returns the answer; one function
            /// serves every member of T.
            /// </summary>
            private readonly Func<string, object[], object> answer;
            /// <summary>
            /// Each entry is the method name with its arguments joined by commas. A null argument
            /// joins as an empty field, which is why the expected OrderSend text has ",,".
            /// </summary>
            public readonly List<string> Calls = new List<string>();

            public Fake(Func<string, object[], object> answer) : base(typeof(T)) { this.answer = answer; }

            /// <summary>
            /// Calls made through this object are routed to Invoke.
            /// </summary>
            public T Object => (T)GetTransparentProxy();

            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                Calls.Add(call.MethodName + "(" + string.Join(",", call.Args) + ")");
                var result = answer(call.MethodName, call.Args);
                var type = ((MethodInfo)call.MethodBase).ReturnType;
                // A null answer for a value-type return becomes that type's default (0, false).
                // Members the answer function ignores still get a value the proxy can hand back.
                if (result == null && type.IsValueType && type != typeof(void))
                    result = Activator.CreateInstance(type);
                return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
            }
        }

        /// <summary>
        /// Bid/ask pairs with mids of 4.31, 4.01, 1.11 and 0.80. Every calculator expectation below
        /// is built from these.
        /// </summary>
        private static readonly Dictionary<string, Quote> Quotes = new Dictionary<string, Quote>
        {
            ["EURPLN"] = new Quote(4.30m, 4.32m), ["USDPLN"] = new Quote(4.00m, 4.02m),
            ["EURUSD"] = new Quote(1.10m, 1.12m), ["USDCHF"] = new Quote(0.79m, 0.81m),
        };

        private static CalculatorViewModel Calculator(InstrumentGroup group, string name, string baseCurrency, string quoted,
            decimal bid, decimal ask, decimal size, decimal rate, object sender = null)
        {
            // Every calculator built here shares these instrument figures. The 100000 is the unit
            // count that size and the PLN rate multiply in each contract value below.
            var info = new InstrumentInfo(name, 0.0001m, 4, 100000, 0, 0, 10m, -2m, 1m, 0, 0.01m);
            // Any call other than TryGetInstrumentInfo answers null, which Invoke turns into the
            // default for value returns.
            var infoProvider = new Fake<IInstrumentInfoProvider>((m, a) => m == "TryGetInstrumentInfo" ? info : null);
            // GetInstruments returns the names listed in quoted; any other call looks up its first
            // argument in the quote table and answers null for an unknown name. So quoted decides
            // which cross routes the calculator can find.
            var quotes = new Fake<IQuoteAggregator>((m, a) => m == "GetInstruments"
                ? quoted.Split(' ').ToList()
                : (object)(Quotes.TryGetValue((string)a[0], out var q) ? q : null));
            var settings = new InstrumentSettings(name, group, baseCurrency, -4, rate, 1, 5m, 10m);
            return new CalculatorViewModel(name, bid, ask, size, settings, infoProvider.Object, quotes.Object, sender ?? new object());
        }

        /// <summary>
        /// Size 0.1 of 100000 gives 10000 units of the base currency, valued at its PLN rate. The
        /// EURPLN ask 4.32 gives 43200, and 1.11 * 4.01 gives 44511. Commission is value * 2 *
        /// 0.0001, e.g. 43200 * 0.0002 = 8.64.
        /// </summary>
        [Theory]
        [InlineData(InstrumentGroup.Forex, "EURPLN", "EUR", "EURPLN", 43200, 8.64)]           // XXXPLN: EURPLN ask
        [InlineData(InstrumentGroup.Forex, "EURUSD", "EUR", "EURPLN EURUSD", 43100, 8.62)]    // XXXYYY: EURPLN mid
        [InlineData(InstrumentGroup.Forex, "EURUSD", "EUR", "EURUSD USDPLN", 44511, 8.9022)]  // XXXUSD: 1.11 * 4.01
        [InlineData(InstrumentGroup.Forex, "CHFJPY", "CHF", "USDCHF USDPLN", 50125, 10.025)]  // USDXXX: 4.01 / 0.80
        [InlineData(InstrumentGroup.Forex, "ABCDEF", "ABC", "ABCDEF", 0, 1)]                   // no route: 0, commission floor 1
        public void CalculatorValuesForexThroughEachCrossToPln(InstrumentGroup group, string name, string baseCurrency,
            string quoted, double contractValue, double commission)
        {
            // Bid and ask are 1, yet the expected values come from the table's crosses; the
            // instrument's own price does not enter them.
            var vm = Calculator(group, name, baseCurrency, quoted, 1m, 1m, 0.1m, 0.0001m);

            Assert.Equal((decimal)contractValue, vm.ContractValue);
            Assert.Equal((decimal)commission, vm.Commission);
        }

        [Fact]
        public void CalculatorValuesEquitiesAndIndicesByGroupRules()
        {
            // Equities: the rate, but at least twice 12 units of the market's currency.
            var de = Calculator(InstrumentGroup.EquitiesDE, "SAP", "EUR", "EURPLN", 100m, 101m, 10m, 0.0015m);
            Assert.Equal(101m * 4.31m * 10m, de.ContractValue);              // EURPLN mid
            // Here 101 * 4.31 * 10 = 4353.1 at the 0.0015 rate, doubled, is about 13.06. That is
            // below the 2 * 12 * 4.31 = 103.44 floor, so the floor applies.
            Assert.Equal(2 * 12 * 4.31m, de.Commission);
            var us = Calculator(InstrumentGroup.EquitiesUS, "AAPL", "USD", "USDPLN", 100m, 101m, 1000m, 0.0015m);
            // Here 101 * 4.01 * 1000 = 405010, so the doubled rate gives 1215.03. That is above
            // the 2 * 12 * 4.01 = 96.24 floor, so the rate applies.
            Assert.Equal(101m * 4.01m * 1000m * 2 * 0.0015m, us.Commission);

            // Indices (CFD): the fixed minimum below the volume threshold, nothing above it; the
            // effective spread is in index points.
            var index = Calculator(InstrumentGroup.Indices, "DE30", "EUR", "EURPLN", 15000m, 15002m, 1m, 0m);
            // The value uses the ask, 15002, converted at the EURPLN mid: 64658.62.
            Assert.Equal(15002m * 4.31m, index.ContractValue);
            Assert.Equal(5m, index.Commission);
            // This evaluates to 2000.5, and the next check expects it shown in points.
            Assert.Equal(5m / 10m + 2m * 1000m, index.EffectiveSpread);
            Assert.Equal("pkt", index.FormattedEffectiveSpread.Split(' ').Last());
            // A size of 10 is past the volume threshold, so the commission the instrument reports
            // drops to 0.
            index.ContractSize = 10m;
            Assert.Equal(0m, index.Instrument.Commission());
        }

        [Fact]
        public void CalculatorMarginSpreadAndPipValueFollowPriceAndSize()
        {
            var panel = new object();
            var vm = Calculator(InstrumentGroup.Forex, "EURPLN", "EUR", "EURPLN", 4.3000m, 4.3002m, 0.1m, 0.0001m, panel);
            Assert.Equal(1m, vm.PointValue);                          // size * tick value
            // 0.0002 is the starting spread, so 0.1 * 0.0002 * 10 * 10000 = 2.
            Assert.Equal(0.1m * 0.0002m * 10m * 10000m, vm.SpreadValue);
            Assert.Equal(0m, vm.MarginRequired);                      // none until a price arrives

            // Only the ask moves, so the spread widens to 0.0004 and SpreadValue doubles to 4.
            // With the new price the margin becomes 200.
            vm.OnPriceChanged("EURPLN", 4.3000m, 4.3004m, 4m, 2000m);
            Assert.Equal(200m, vm.MarginRequired);
            Assert.Equal(4m, vm.SpreadValue);
            Assert.Equal(0.1m * (vm.Commission / 1m + 0.0004m * 10000m), vm.EffectiveSpread);
            vm.OnPriceChanged("GBPPLN", 5m, 5m, 1m, 9999m);           // not a key instrument
            Assert.Equal(200m, vm.MarginRequired);

            // The panel's size passes through zero and the margin follows the new size.
            WeakReferenceMessenger.Default.Send(new SizeChangedMessage(0m, panel));
            // Both messages name the panel object the calculator was built with. The margin of 200
            // at size 0.1 must become 400 at size 0.2, even after passing through size zero.
            WeakReferenceMessenger.Default.Send(new SizeChangedMessage(0.2m, panel));
            Assert.Equal(400m, vm.MarginRequired);
        }

        [Fact]
        public void SettingsConfirmSavesTheEditedFields()
        {
            var order = new OrderSettings(false, true, SlTpUnit.Pips, PLUnit.Pln, false, HedgeClosePriority.OldestFirst, true,
                CloseType.CloseAll, new NotificationSettings(true, WindowLocationID.UpperRight), new ObservableCollection<decimal> { 1m, 0.1m });
            // The view model starts from these stored options; only the fields edited below should
            // differ in the saved message.
            var vm = new SettingsWindowViewModel(order, new ChartingSettings(ChartingColor.Monochrome, true),
                new NewsSettings("http://127.0.0.1/news", NewsChannelType.Training | NewsChannelType.Promotion), "EURPLN");
            var recipient = new object();
            SettingsSaveMessage saved = null;
            // Keeps the message that ConfirmCommand publishes, so it can be read after
            // unregistering.
            WeakReferenceMessenger.Default.Register<SettingsSaveMessage>(recipient, (r, m) => saved = m);

            vm.PLUnit = new PLUnitViewModel(PLUnit.PipsPerDeciLot);
            vm.IncludeCommission = true;
            vm.DefaultCloseAction = new CloseActionViewModel(CloseType.DeleteAllPending);
            vm.ChangeWindowLocationToLowerLeft.Execute(null);
            vm.Promotions = false;
            vm.MacroAnalysis = true;
            vm.OnAddOrderSize(0.5m);
            vm.OnAddOrderSize(0.5m);                                  // duplicate ignored
            vm.OnRemoveOrderSize(new List<decimal> { 1m, 0.1m, 0.5m }); // never removes the last
            vm.ConfirmCommand.Execute(null);
            WeakReferenceMessenger.Default.UnregisterAll(recipient);

            var o = saved.OrderOptions;
            // Unedited fields keep their stored values, while PL unit, commission and close action
            // take the edits.
            Assert.Equal((false, true, SlTpUnit.Pips, PLUnit.PipsPerDeciLot, true, HedgeClosePriority.OldestFirst, true, CloseType.DeleteAllPending),
                (o.ConfirmOrders, o.ConfirmCloseAll, o.SlTpUnit, o.PLUnit, o.IncludeCommission, o.HedgeClosePriority, o.PreventHedging, o.CloseAction));
            Assert.Equal(WindowLocationID.LowerLeft, o.NotificationSettings.WindowLocation);
            // After the duplicate 0.5 is ignored and the removal, 0.1 is the only size left.
            Assert.Equal(new[] { 0.1m }, o.OrderSizes);
            Assert.Equal(ChartingColor.Monochrome, saved.ChartingOptions.ChartingColor);
            // Clearing Promotion and setting MacroAnalysis leaves Training | MacroAnalysis, and
            // the news address passes through untouched.
            Assert.Equal(NewsChannelType.Training | NewsChannelType.MacroAnalysis, saved.NewsSettings.Channels);
            Assert.Equal("http://127.0.0.1/news", saved.NewsSettings.NewsInfoUri);

            // A stored colour outside the enum (0) is confirmed as the default Color.
            WeakReferenceMessenger.Default.Register<SettingsSaveMessage>(recipient, (r, m) => saved = m);
            new SettingsWindowViewModel(order, new ChartingSettings(0, true), new NewsSettings(null, 0), "EURPLN").ConfirmCommand.Execute(null);
            WeakReferenceMessenger.Default.UnregisterAll(recipient);
            Assert.Equal(ChartingColor.Color, saved.ChartingOptions.ChartingColor);
        }

        /// <summary>
        /// The orders differ in type, lots, profit and open day, the fields the hedge priorities
        /// choose by.
        /// </summary>
        private static Meta4Order Order(int id, OrderCommand type, decimal lots, decimal profit, int day) =>
            new Meta4Order("EURPLN", id, type, lots, 4.3m, 0, 0, 0, profit, 0, 0, 0, new DateTime(2024, 1, day));

        /// <summary>
        /// Every command call answers 7, so only the number of returned ids carries information.
        /// </summary>
        private static Fake<ICommandManager> Commands() => new Fake<ICommandManager>((m, a) => 7);

        [Fact]
        public void SimpleExecutorSendsOneOrderWithThePanelsMagicNumber()
        {
            var commands = Commands();
            var ids = new SimpleOrderExecutor(commands.Object).SendOrder("EURPLN", null, OrderCommand.BuyLimit, 0.3m, 4.2m, 20, 40,
                SlTpUnit.Pips, out var plan);

            Assert.Equal(new[] { 7 }, ids);
            // Decimals are formatted in the current culture on both sides. The empty field comes
            // from a null argument, and the call ends with the SmartOrders magic number,
            // DateTime.MinValue and False.
            Assert.Equal(new[] { $"OrderSend(EURPLN,BuyLimit,{0.3m},{4.2m},0,20,40,Pips,,{(int)MagicNumber.SmartOrders},{DateTime.MinValue},False)" },
                commands.Calls);
            Assert.False(plan.DisableBuyCommands || plan.DisableSellCommands);
        }

        /// <summary>
        /// A 2-lot buy against the sells works out as follows. Most profitable closes order 2
        /// (profit 9), then 1 lot of order 1 (5). Least profitable closes order 3 (-4), then 1 lot
        /// of order 1. Oldest closes 2 of order 1's 3 lots. Smallest closes the two 1-lot orders, 2
        /// and 3.
        /// </summary>
        [Theory]
        [InlineData(HedgeClosePriority.MostProfitableFirst, "CloseOrder(2,1,EURPLN,False)|CloseOrder(1,1,EURPLN,False)")]
        [InlineData(HedgeClosePriority.LeastProfitableFirst, "CloseOrder(3,1,EURPLN,False)|CloseOrder(1,1,EURPLN,False)")]
        [InlineData(HedgeClosePriority.OldestFirst, "CloseOrder(1,2,EURPLN,False)")]
        [InlineData(HedgeClosePriority.SmallestFirst, "CloseOrder(2,1,EURPLN,False)|CloseOrder(3,1,EURPLN,False)")]
        public void PreventHedgeClosesOppositeOrdersInPriorityOrder(HedgeClosePriority priority, string expected)
        {
            // Sells 1, 2 and 3 oppose the new buy. Buy 4 shares its direction and buy-limit 5 is
            // pending, so neither is closed in any case.
            var orders = new[]
            {
                Order(1, OrderCommand.Sell, 3m, 5m, 1), Order(2, OrderCommand.Sell, 1m, 9m, 2),
                Order(3, OrderCommand.Sell, 1m, -4m, 3), Order(4, OrderCommand.Buy, 5m, 50m, 1),
                Order(5, OrderCommand.BuyLimit, 5m, 0m, 1),
            };
            var commands = Commands();
            var provider = new Fake<IOrdersProvider>((m, a) => orders.AsEnumerable());
            var executor = new PreventHedgeOrderExecutor(commands.Object, provider.Object) { HedgeClosePriority = priority };

            var ids = executor.SendOrder("EURPLN", null, OrderCommand.Buy, 2m, 0m, 0, 0, SlTpUnit.Pips, out var plan);

            // The sells absorb the whole 2 lots, so no OrderSend follows the closes.
            Assert.Equal(expected, string.Join("|", commands.Calls));
            // One id is returned for each command issued, close or send.
            Assert.Equal(commands.Calls.Count, ids.Length);
            Assert.True(plan.DisableBuyCommands && plan.DisableSellCommands);
        }

        [Fact]
        public void PreventHedgeSendsTheRemainderOrAPlainOrderAndRejectsPendingOrders()
        {
            var orders = new[] { Order(1, OrderCommand.Buy, 1m, 5m, 1) };
            var provider = new Fake<IOrdersProvider>((m, a) => orders.AsEnumerable());
            var commands = Commands();
            var executor = new PreventHedgeOrderExecutor(commands.Object, provider.Object);

            // The 1-lot buy covers only part of the 1.5-lot sell. It is closed whole, and the
            // remaining 0.5 is sent with the 10 that came with the order.
            executor.SendOrder("EURPLN", null, OrderCommand.Sell, 1.5m, 0m, 10, 0, SlTpUnit.Pips, out var netted);
            Assert.Equal("CloseOrder(1,1,EURPLN,False)", commands.Calls[0]);
            Assert.StartsWith($"OrderSend(EURPLN,Sell,{0.5m},0,0,10,0,Pips,", commands.Calls[1]);

            commands.Calls.Clear();
            // The provider still reports only the buy, so a further buy has nothing to net against
            // and goes out unchanged. The plan then disables only the sell side.
            executor.SendOrder("EURPLN", null, OrderCommand.Buy, 1m, 0m, 0, 0, SlTpUnit.Pips, out var plain);
            Assert.StartsWith("OrderSend(EURPLN,Buy,1,", Assert.Single(commands.Calls));
            Assert.False(plain.DisableBuyCommands);
            Assert.True(plain.DisableSellCommands);

            // A pending order type is rejected rather than netted.
            Assert.Throws<ArgumentException>(() => executor.SendOrder("EURPLN", null, OrderCommand.SellStop, 1m, 4m, 0, 0, SlTpUnit.Pips, out _));
        }

        [Fact]
        public void SortersOrderDecimalsInPlace()
        {
            var collection = new ObservableCollection<decimal> { 2m, 0.5m, 1m };
            // The collection is sorted in place, ascending, so the same instance holds the new
            // order.
            ObservableCollectionSorter.Sort(collection);
            Assert.Equal(new[] { 0.5m, 1m, 2m }, collection);

            var list = new List<object> { 3m, 1m };
            IListSorter.Sort(list);
            Assert.Equal(new object[] { 1m, 3m }, list);
            // A boxed int cannot be unboxed as decimal, so a list mixing 1m with 2 throws.
            Assert.Throws<InvalidCastException>(() => IListSorter.Sort(new List<object> { 1m, 2 }));
        }
    }
}
