using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using DoM.ProxyBridge.Data.Enums;
using SmartOrders.Domain;
using Xunit;

namespace SmartOrders.Tests
{
    /// <summary>
    /// Depth of market end to end: SOConfig, InstrumentInfoProvider and DoMManager as Ioc builds
    /// them and Bridge starts them, against the DoM proxy stand-in (stubs/DoMProxy) on loopback.
    /// </summary>
    [Collection("CurrentDirectory")]
    public class DoMProxyTests : IDisposable
    {
        /// <summary>
        /// Read before the constructor changes the directory, and restored in Dispose.
        /// </summary>
        private readonly string oldDirectory = Environment.CurrentDirectory;
        private readonly Process proxy;
        /// <summary>
        /// Filled from the process output thread, so every access locks it.
        /// </summary>
        private readonly List<string> printed = new List<string>();
        /// <summary>
        /// DoMManager writes received books here, and the tests read them back with TryGetDoMData.
        /// </summary>
        private readonly InstrumentInfoProvider instruments = new InstrumentInfoProvider();
        private readonly DoMManager dom;

        public DoMProxyTests()
        {
            // As in DomainTests: the hard-coded instruments download goes to a dead loopback proxy.
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:9", true);
            // Each test has its own empty directory, which Dispose deletes with everything in it.
            Environment.CurrentDirectory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            var files = Directory.CreateDirectory(Path.Combine(Environment.CurrentDirectory, "experts", "files")).FullName;
            // Binding port 0 lets the system pick a free port. The listener is stopped again so
            // the proxy can bind that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            File.WriteAllText(Path.Combine(files, "smartorders.config"), "<config version='9'><domSettings maxSubscribedInstrumentCount='1' contextMaxQueueSize='5' " +
                $"reconnectStartQuantum='1' reconnectMaxDelay='4'><proxyConnectionSettings host='127.0.0.1' port='{port}'/></domSettings></config>");
            // Only EURUSD and GBPUSD are defined, so XAUUSD is refused as an invalid name. The
            // base currency is the first three letters, for example EUR.
            File.WriteAllText(Path.Combine(files, "instruments.config"), "<config><instrumentSettings>" + string.Concat(new[] { "EURUSD", "GBPUSD" }.Select(name =>
                $"<instrument name='{name}' instrumentGroup='Forex' baseCurrency='{name.Substring(0, 3)}' pipPosition='4' displayDoMVolume='Million' multiplier='1' deposit='0.01' commissionRate='0' minimumQuantity='1' minCommission='0' minCommissionMaxVolume='0'/>")) +
                "</instrumentSettings></config>");

            // The files must exist before Reload, and the config must be loaded before DoMManager
            // is built from it.
            var config = new SOConfig();
            config.Reload();
            dom = new DoMManager(instruments, config);

            // DoMProxy.exe is run under mono from the test assembly's directory, with its input
            // and output redirected.
            proxy = Process.Start(new ProcessStartInfo("mono", $"\"{Path.Combine(Path.GetDirectoryName(GetType().Assembly.Location), "DoMProxy.exe")}\" {port}")
                { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true });
            // The handler runs on another thread, and null Data marks the end of the stream.
            proxy.OutputDataReceived += (s, e) => { if (e.Data != null) lock (printed) printed.Add(e.Data); };
            proxy.BeginOutputReadLine();
            // Connect only once the proxy listens. If the wait fails, the constructor cleans up
            // itself, because a constructor that throws leaves no instance for xUnit to dispose.
            try { WaitFor("listening on 127.0.0.1:" + port); }
            catch { Dispose(); throw; }
            dom.Connect();
        }

        public void Dispose()
        {
            // Kill throws InvalidOperationException when the process has already exited.
            try { proxy.Kill(); } catch (InvalidOperationException) { }
            proxy.Dispose();
            // The old directory is restored first, so the one being deleted is no longer current.
            var dir = Environment.CurrentDirectory;
            Environment.CurrentDirectory = oldDirectory;
            Directory.Delete(dir, true);
        }

        // Waits until the stand-in has printed a line containing text.
        private void WaitFor(string text)
        {
            // Polls every 20 ms for up to 15 s and matches a substring of any line printed so far,
            // including older ones. That is why the second test clears printed before waiting
            // again.
            for (var watch = Stopwatch.StartNew(); watch.Elapsed < TimeSpan.FromSeconds(15); Thread.Sleep(20))
                lock (printed)
                    if (printed.Any(line => line.Contains(text))) return;
            lock (printed) throw new TimeoutException($"no '{text}' in:\n" + string.Join("\n", printed));
        }

        // Gives the stand-in a book and waits until the provider holds one with that best bid.
        private void Book(string line, double bestBid)
        {
            proxy.StandardInput.WriteLine(line);
            proxy.StandardInput.Flush();
            // Uses the exact best bid, so each book in a test has a different best bid and a wait
            // cannot be satisfied by an earlier book.
            for (var watch = Stopwatch.StartNew(); watch.Elapsed < TimeSpan.FromSeconds(10); Thread.Sleep(20))
                if (instruments.TryGetDoMData("EURUSD", 1)?.Bid(0) == bestBid) return;
            lock (printed) throw new TimeoutException("no book with bid " + bestBid + "\n" + string.Join("\n", printed));
        }

        [Fact]
        public void SubscribedBookReachesTheProviderUntilUnsubscribed()
        {
            Assert.Equal(RegisterInstrumentResult.Success, dom.SubscribeInstrument("EURUSD"));
            // The proxy sees the name as EUR/USD although EURUSD was subscribed, so book lines use
            // the slashed form.
            WaitFor("registered EUR/USD");
            // Subscribed, but no book has arrived yet.
            Assert.Null(instruments.TryGetDoMData("EURUSD", 3));

            Book("EUR/USD 1.0850:1000000,1.0849:2000000 | 1.0852:500000,1.0853:1500000", 1.0850);

            // Three levels are asked for while the book has two per side, so the third level reads
            // 0.
            var data = instruments.TryGetDoMData("EURUSD", 3);
            Assert.Equal(new[] { 1.0850, 1.0849, 0 }, Enumerable.Range(0, 3).Select(data.Bid));
            Assert.Equal(new[] { 1000000d, 2000000, 0 }, Enumerable.Range(0, 3).Select(data.BidVolume));
            Assert.Equal(new[] { 1.0852, 1.0853, 0 }, Enumerable.Range(0, 3).Select(data.Ask));
            Assert.Equal(new[] { 500000d, 1500000, 0 }, Enumerable.Range(0, 3).Select(data.AskVolume));

            dom.UnsubscribeInstrument("EURUSD");
            WaitFor("deregistered EUR/USD");
            Assert.False(dom.IsInstrumentSubscribed("EURUSD"));
        }

        [Fact]
        public void UnknownNamesAndTheLimitAreRefusedAndADroppedClientResubscribes()
        {
            Assert.Equal(RegisterInstrumentResult.Success, dom.SubscribeInstrument("EURUSD"));
            Assert.Equal(RegisterInstrumentResult.InvalidInstrumentName, dom.SubscribeInstrument("XAUUSD"));
            // The limit (1 here) counts distinct instruments.
            Assert.Equal(RegisterInstrumentResult.RegisteredInstrumentsOverflow, dom.SubscribeInstrument("GBPUSD"));
            WaitFor("registered EUR/USD");
            Book("EUR/USD 1.0850:1000000 | 1.0852:500000", 1.0850);

            // Without clearing, the earlier "registered EUR/USD" line would satisfy the wait below
            // at once.
            lock (printed) printed.Clear();
            proxy.StandardInput.WriteLine("drop");
            proxy.StandardInput.Flush();
            WaitFor(" disconnected");
            // The client waits 3 s after a disconnect, reconnects, is authorized and registers again.
            WaitFor("registered EUR/USD");
            Assert.True(dom.IsInstrumentSubscribed("EURUSD"));
            // A new best bid proves that books reach the provider again after the reconnect.
            Book("EUR/USD 1.0860:3000000 | 1.0862:700000", 1.0860);
        }
    }
}
