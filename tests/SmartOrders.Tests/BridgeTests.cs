/*
 * Exercises the static Bridge entry points and the Ioc container against a throwaway working
 * directory. The constructor fills that directory with the config files Bridge reads, and Dispose
 * deletes it. Private static fields of Bridge are read and written through reflection, both to
 * reset them before each test and to supply what Initialize cannot set. RealProxy fakes and an
 * IOrderSink record calls as strings, so each test asserts on an exact, ordered list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Threading;
using Microsoft.Extensions.DependencyInjection;
using NLog;
using NLog.Targets;
using SmartOrders.MT4;
using Xunit;

namespace SmartOrders.Tests
{
    /// <summary>
    /// Bridge and Ioc as the terminal reaches them. Bridge is static, so these tests share the
    /// working-directory collection (run one at a time) and start from the state before Initialize.
    /// Under Mono Initialize stops at resolving IWindowManager: its chain reaches NotificationManager
    /// and NewsManager, whose fields have WPF types that cannot load here. The tests then set the
    /// fields Initialize would have set from Ioc.Container (or a recording stand-in for the window
    /// manager and the news manager), as the rest of Initialize does.
    /// </summary>
    [Collection("CurrentDirectory")]
    public class BridgeTests : IDisposable
    {
        /// <summary>
        /// Captured as the object is built, before the constructor switches to the temp folder, so
        /// Dispose can return to it.
        /// </summary>
        private readonly string oldDirectory = Environment.CurrentDirectory;

        public BridgeTests()
        {
            // The terminal finds NLog.config beside its exe; the test host's exe lies elsewhere.
            if (LogManager.Configuration == null)
                LogManager.Configuration = new NLog.Config.XmlLoggingConfiguration(Path.Combine(Path.GetDirectoryName(typeof(Bridge).Assembly.Location), "NLog.config"));
            // Nulls every mutable private static field so each test starts as though
            // Bridge.Initialize had never run; readonly fields keep their values.
            foreach (var field in typeof(Bridge).GetFields(BindingFlags.NonPublic | BindingFlags.Static).Where(f => !f.IsInitOnly))
                field.SetValue(null, null);
            // Any request that uses the default proxy goes to local port 9 instead of to outside
            // hosts.
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:9", true);
            // A fresh random folder under temp becomes the working directory, and SOConfig
            // resolves experts\files\smartorders.config from it.
            Environment.CurrentDirectory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            var files = Directory.CreateDirectory(Path.Combine(Environment.CurrentDirectory, "experts", "files")).FullName;
            File.WriteAllText(Path.Combine(files, "smartorders.config"), "<config version='9'><liveUpdate updateInfoUri='http://127.0.0.1:9/'/><news newsInfoUri='http://127.0.0.1:9/' newsChannels='0'/><domSettings maxSubscribedInstrumentCount='5' contextMaxQueueSize='5' reconnectStartQuantum='5' reconnectMaxDelay='640'><proxyConnectionSettings host='127.0.0.1' port='9'/></domSettings></config>");
            // Two saved positions for the same instrument, which the chart test expects to be
            // taken in order: (10,20), then (30,40).
            File.WriteAllText(Path.Combine(files, "window.config"), "<config version='3'><positions><position instrument='EURUSD' x='10' y='20'/><position instrument='EURUSD' x='30' y='40'/></positions></config>");
        }

        public void Dispose()
        {
            // Read before switching back, because this is the temp folder to remove.
            var dir = Environment.CurrentDirectory;
            Environment.CurrentDirectory = oldDirectory;
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Reach a private static field of Bridge by name; a misspelt name makes GetField return
        /// null, and the call then fails with a NullReferenceException.
        /// </summary>
        private static T Get<T>(string field) => (T)typeof(Bridge).GetField(field, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        private static void Set(string field, object value) => typeof(Bridge).GetField(field, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, value);

        private static void Initialize()
        {
            Bridge.Initialize(false);
            Set("orderProvider", Ioc.Container.GetService<IOrdersProvider>());
            var windowConfig = Get<IWindowConfig>("windowConfig");
            // Reloading reads window.config, so initWindowPoints receives the two positions
            // written by the constructor.
            windowConfig.Reload();
            Set("initWindowPoints", windowConfig.WindowPositions);
        }

        // Records every call as "Name(args)"; returns default values.
        private class Fake<T> : RealProxy
        {
            public readonly List<string> Calls = new List<string>();
            public Fake() : base(typeof(T)) { }
            public T Object => (T)GetTransparentProxy();
            /// <summary>
            /// Each call is logged as its method name plus comma-joined arguments; a null argument
            /// prints as nothing, which is why an expected call can end in a bare comma.
            /// </summary>
            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                Calls.Add(call.MethodName + "(" + string.Join(",", call.Args) + ")");
                return new ReturnMessage(null, null, 0, call.LogicalCallContext, call);
            }
        }

        private class Sink : IOrderSink
        {
            public readonly List<string> Events = new List<string>();
            /// <summary>
            /// The tests pass order type 0 for every order, and it appears in these strings as Buy.
            /// </summary>
            public void OnNewOrder(Meta4Order o) => Events.Add($"new {o.Symbol} {o.Order} {o.Type}");
            public void OnModifyOrder(Meta4Order o, Meta4Order n, bool important) => Events.Add("modify " + n.Order);
            public void OnClosedOrder(Meta4Order o) => Events.Add("closed " + o.Order);
            public void OnOrdersUpdated() => Events.Add("updated");
        }

        [Fact]
        public void IocRegistersEveryServiceUnderTheClassTheProgramMeans()
        {
            // Captures only the bare messages of the logger named SmartOrders.Ioc.
            var memory = new MemoryTarget { Layout = "${message}" };
            var config = LogManager.Configuration;
            config.AddRuleForAllLevels(memory, "SmartOrders.Ioc");
            LogManager.Configuration = config;

            Ioc.Init();

            // Each short name n yields SmartOrders.In -> SmartOrders.Domain.n. For example,
            // CommandManager gives SmartOrders.ICommandManager ->
            // SmartOrders.Domain.CommandManager. IWindowFinder is the one registration outside
            // this pattern.
            var expected = ("CommandManager QuoteAggregator SOConfig WindowConfig WindowManager InstrumentInfoProvider DoMManager ChartUpdateProvider " +
                "OrdersProvider AdvancedOrdersManager WindowStateCache NewsManager UI LiveUpdater NewsService NotificationManager Charting AdvancedOrdersConfig")
                .Split(' ').Select(n => $"SmartOrders.I{n} -> SmartOrders.Domain.{n}")
                .Concat(new[] { "SmartOrders.UI.Interfaces.IWindowFinder -> SmartOrders.WindowFinder" });
            // Only the lines after the Container registration: header are compared, in order, so
            // an extra or reordered registration fails the test.
            Assert.Equal(expected, memory.Logs.SkipWhile(l => l != "Container registration:").Skip(1));
            // Registered as scoped, resolved from the root: one shared instance per container.
            Assert.Same(Ioc.Container.GetService<ICommandManager>(), Ioc.Container.GetService<ICommandManager>());
        }

        [Fact]
        public void CheckDotnet8ReportsTheRuntimeFoundInAnyOfTheThreeLocations()
        {
            // A cmd.exe stand-in on PATH for this machine: the x86 folder has no dotnet, the 64-bit one lists the runtimes.
            var bin = Directory.CreateDirectory(Path.Combine(Environment.CurrentDirectory, "bin")).FullName;
            var cmd = Path.Combine(bin, "cmd.exe");
            var path = Environment.GetEnvironmentVariable("PATH");
            Environment.SetEnvironmentVariable("PATH", bin + Path.PathSeparator + path);
            try
            {
                // Only arguments containing Files\dotnet get an 8.0 runtime line, so one location
                // out of three is enough for a result of 0.
                File.WriteAllText(cmd, "#!/bin/sh\ncase \"$*\" in *'Files\\dotnet'*) echo 'Microsoft.NETCore.App 8.0.11';; esac\n");
                System.Diagnostics.Process.Start("chmod", "+x " + cmd).WaitForExit();
                Assert.Equal(0, Bridge.CheckDotnet8());
                // Now every location reports only 6.0, so no 8.0 runtime is found and the result
                // is 1.
                File.WriteAllText(cmd, "#!/bin/sh\necho 'Microsoft.NETCore.App 6.0.36'\n");
                Assert.Equal(1, Bridge.CheckDotnet8());
            }
            finally
            {
                // The script file itself goes away with the temp folder in Dispose.
                Environment.SetEnvironmentVariable("PATH", path);
            }
        }

        [Fact]
        public void CallsBeforeInitializeReportThatTheBridgeIsNotInitialized()
        {
            // -128 is the not-initialized code for these calls; GetDepthOfMarket returns null
            // instead, and UnubscribeInstrument only has to return without throwing.
            Assert.Equal(-128, Bridge.SubscribeInstrument("EURUSD"));
            Assert.Equal(-128, Bridge.Notify(1, "title", "text"));
            Assert.Null(Bridge.GetDepthOfMarket("EURUSD", 5));
            Bridge.UnubscribeInstrument("EURUSD");
        }

        [Fact]
        public void OrderSnapshotsReachTheOrderSinksAtMostOncePerSecond()
        {
            Initialize();
            SynchronizationContext.SetSynchronizationContext(null);
            var sink = new Sink();
            Ioc.Container.GetService<IOrdersProvider>().RegisterAll(sink, true);
            // Builds the parallel arrays TryUpdateOrders takes, one element per order; only ticket
            // and symbol vary, and every other column holds the same constant for all orders.
            void Update(params (string Symbol, int Ticket)[] orders) => Bridge.TryUpdateOrders(orders.Select(o => o.Ticket).ToArray(), orders.Select(o => o.Symbol).ToArray(),
                orders.Select(o => 0).ToArray(), orders.Select(o => 0.1).ToArray(), orders.Select(o => 1.1).ToArray(), orders.Select(o => 0.0).ToArray(), orders.Select(o => 0.0).ToArray(),
                orders.Select(o => 1.1).ToArray(), orders.Select(o => 0.0).ToArray(), orders.Select(o => 0).ToArray(), orders.Select(o => 0.0).ToArray(), orders.Select(o => 0.0).ToArray(),
                orders.Select(o => DateTime.MinValue).ToArray());

            // Submitted as tickets 2, 3, 1 but reported in ticket order; the second snapshot
            // arrives within the same second and adds no event.
            Update(("EURUSD", 2), ("GBPUSD", 3), ("EURUSD", 1));
            Update(("EURUSD", 1));
            Assert.Equal(new[] { "new EURUSD 1 Buy", "new EURUSD 2 Buy", "new GBPUSD 3 Buy", "updated" }, sink.Events);

            // A second later the next snapshot passes; a symbol gone from it gets one empty update.
            Thread.Sleep(1000);
            sink.Events.Clear();
            // Tickets 2 and 3 are missing from this snapshot, so each is reported closed, followed
            // by a single updated event.
            Update(("EURUSD", 1));
            Assert.Equal(new[] { "closed 2", "closed 3", "updated" }, sink.Events);
        }

        [Fact]
        public void ChartsStartedDuringTheStartWindowTakeTheSavedPositionsInTurn()
        {
            Initialize();
            // These fakes replace the window manager, the state cache and the news manager that
            // Initialize could not build.
            var windows = new Fake<IWindowManager>();
            var cache = new Fake<IWindowStateCache>();
            var news = new Fake<INewsManager>();
            Set("windowManager", windows.Object);
            Set("windowStateCache", cache.Object);
            Set("newsManager", news.Object);

            // All three starts fall inside the start window opened by Initialize. The first two
            // EURUSD charts take the saved positions in order, and the third finds none left and
            // opens a plain window.
            Assert.True(Bridge.EAStart("EURUSD", 60, (IntPtr)1, 123, true));
            Assert.True(Bridge.EAStart("EURUSD", 60, (IntPtr)2, 123, true));
            Assert.True(Bridge.EAStart("EURUSD", 60, (IntPtr)3, 123, true));
            // A null symbol or a zero window handle is refused with false and makes no window
            // manager calls.
            Assert.False(Bridge.EAStart(null, 60, (IntPtr)4, 123, true));
            Assert.False(Bridge.EAStart("EURUSD", 60, IntPtr.Zero, 123, true));
            Assert.Empty(cache.Calls);
            // After the two-second start window stale window states are pruned and every chart gets
            // the window the state cache gives it.
            Set("initializeTime", DateTime.Now.AddSeconds(-2));
            Assert.True(Bridge.EAStart("GBPUSD", 60, (IntPtr)5, 123, true));

            Assert.Equal(new[] { "EAStart(123,True)", "CreateMdiWindow(EURUSD,1,10,20,)", "EAStart(123,True)", "CreateMdiWindow(EURUSD,2,30,40,)",
                "EAStart(123,True)", "CreateWindow(EURUSD,3)", "EAStart(123,True)", "CreateWindow(GBPUSD,5)" }, windows.Calls);
            Assert.Equal(new[] { "ClearObsolete()" }, cache.Calls);
            // Each of the four accepted starts passes the account settings to the news manager
            // once.
            Assert.Equal(4, news.Calls.Count(c => c == "SetAccountSettings(123,True)"));
        }
    }
}
