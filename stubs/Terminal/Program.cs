// Stand-in for the trading terminal's part (the expert and the native module NativeModule/src/Module1.cs):
// it loads the plug-in (SmartOrders.dll) and calls SmartOrders.Bridge the way the expert does, one
// call per line of standard input, and prints what each call returns, or the exception it throws.
// Input: a call name and its arguments separated by spaces; "quoted text" keeps spaces; "" is an
// empty string and - is null. See the README for the calls and an example.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using SmartOrders;
using SmartOrders.CommandResults;
using SmartOrders.MT4;

namespace SmartOrders.Terminal
{
    public static class Program
    {
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1);

        public static void Main()
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                var args = Split(line);
                if (args.Count == 0 || args[0].StartsWith("#")) continue;
                try
                {
                    Console.WriteLine(args[0] + " -> " + Call(args[0], args.Skip(1).ToArray()));
                }
                catch (Exception e)
                {
                    Console.WriteLine(args[0] + " threw " + e.GetType().Name + ": " + e.Message);
                }
            }
        }

        private static string Call(string name, string[] a)
        {
            switch (name)
            {
                case "CheckDotnet8": return Bridge.CheckDotnet8().ToString();
                case "Initialize": return Bridge.Initialize(bool.Parse(a[0])).ToString();
                case "Deinitialize": Bridge.Deinitialize(); return "done";
                case "EAStart": return Bridge.EAStart(a[0], I(a[1]), H(a[2]), I(a[3]), bool.Parse(a[4])).ToString();
                case "EAStop": Bridge.EAStop(a[0], I(a[1]), H(a[2])); return "done";
                case "UpdateInstrument":
                    Bridge.UpdateInstrument(a[0], I(a[1]), D(a[2]), D(a[3]), D(a[4]), D(a[5]), D(a[6]), D(a[7]), D(a[8]), D(a[9]), D(a[10]));
                    return "done";
                case "UpdatePrice": Bridge.UpdatePrice(a[0], D(a[1]), D(a[2]), D(a[3]), D(a[4])); return "done";
                case "UpdateAggregation":
                    Bridge.UpdateAggregation(a[0], D(a[1]), D(a[2]), D(a[3]), D(a[4]), D(a[5]), D(a[6]), D(a[7]));
                    return "done";
                case "UpdateHeartbeat": Bridge.UpdateHeartbeat(I(a[0])); return "done";
                case "TryUpdateOrders": return UpdateOrders(a);
                case "GetLogMessage":
                    // The terminal's buffer holds 254 characters and the terminator.
                    var log = Bridge.GetLogMessage();
                    return log == null ? "0" : "1 " + Cut(log, 254);
                case "GetOrderSend":
                {
                    var d = Bridge.GetOrderSend(a[0], a[0] == string.Empty);
                    if (d == null) return "0";
                    // The terminal gets ints and doubles; the expiration in seconds since 1970 (0 for none).
                    return string.Format(Inv, "1 id={0} instrument={1} cmd={2} volume={3} price={4} slippage={5} sl={6} tp={7} slTpUnit={8} comment=\"{9}\" magic={10} expiration={11}",
                        d.CommandId, Cut(d.InstrumentName, 49), (int)d.Command, (double)d.Volume, (double)d.Price, d.Slippage, (double)d.StopLoss, (double)d.TakeProfit,
                        (int)d.SlTpUnit, d.Comment == null ? "" : Cut(d.Comment, 98), d.MagicNumber,
                        d.Expiration == DateTime.MinValue ? 0 : (long)(d.Expiration - Epoch).TotalSeconds);
                }
                case "GetCloseOrder":
                {
                    var d = Bridge.GetCloseOrder(a[0], a[0] == string.Empty);
                    return d == null ? "0" : string.Format(Inv, "1 id={0} order={1} volume={2}", d.CommandId, d.Order, d.Volume);
                }
                case "GetModifyOrder":
                {
                    var d = Bridge.GetModifyOrder(a[0], a[0] == string.Empty);
                    return d == null ? "0" : string.Format(Inv, "1 id={0} order={1} openPrice={2} sl={3} tp={4}", d.CommandId, d.Order, d.OpenPrice, d.StopLoss, d.TakeProfit);
                }
                case "GetCloseAll":
                {
                    var d = Bridge.GetCloseAll();
                    return d == null ? "0" : "1 id=" + d.CommandId;
                }
                case "GetDeleteAll":
                {
                    var d = Bridge.GetDeleteAll();
                    return d == null ? "0" : "1 id=" + d.CommandId;
                }
                case "GetCloseAllForInstrument":
                {
                    var d = Bridge.GetCloseAllForInstrument();
                    return d == null || d.Instrument == null ? "0" : "1 id=" + d.CommandId + " instrument=" + d.Instrument;
                }
                case "GetDeleteAllForInstrument":
                {
                    var d = Bridge.GetDeleteAllForInstrument();
                    return d == null || d.Instrument == null ? "0" : "1 id=" + d.CommandId + " instrument=" + d.Instrument;
                }
                case "ReportOrderResult":
                {
                    // The terminal always hands over ParametersCount values; missing ones are 0.
                    var p = new double[CommandResultParametersInfo.ParametersCount];
                    for (int i = 6; i < a.Length && i - 6 < p.Length; i++) p[i - 6] = D(a[i]);
                    Bridge.ReportOrderResult(I(a[0]), I(a[1]), a[2], I(a[3]), a[4], I(a[5]), p);
                    return "done";
                }
                case "SubscribeInstrument": return Bridge.SubscribeInstrument(a[0]).ToString();
                case "UnubscribeInstrument": Bridge.UnubscribeInstrument(a[0]); return "done";
                case "GetDepthOfMarket":
                {
                    // The terminal asks for 5 levels: -64 without a name, -1 when there is no book,
                    // 1 when the book is the one whose domId it holds (optional second argument), else 0.
                    if (a[0] == null) return "-64";
                    var d = Bridge.GetDepthOfMarket(a[0], 5);
                    if (d == null) return "-1";
                    if (a.Length > 1 && I(a[1]) == d.DoMId) return "1";
                    var levels = Enumerable.Range(0, d.DoMSize).Select(i => string.Format(Inv, "{0}:{1}/{2}:{3}", d.Bid(i), d.BidVolume(i), d.Ask(i), d.AskVolume(i)));
                    return "0 domId=" + d.DoMId + " " + string.Join(" ", levels);
                }
                case "Notify": return Bridge.Notify(I(a[0]), a[1], a[2]).ToString();
                case "UpdateParams": return UpdateParams(a);
                default: return "unknown call";
            }
        }

        /// <summary>
        /// One order per argument: symbol,ticket,type,lots,openPrice,sl,tp,closePrice,profit,pipProfit,commission,swap,openTime
        /// (openTime in seconds since 1970, as the terminal hands it).
        /// </summary>
        private static string UpdateOrders(string[] a)
        {
            var o = a.Select(x => x.Split(',')).ToArray();
            Bridge.TryUpdateOrders(o.Select(x => I(x[1])).ToArray(), o.Select(x => x[0]).ToArray(), o.Select(x => I(x[2])).ToArray(),
                o.Select(x => D(x[3])).ToArray(), o.Select(x => D(x[4])).ToArray(), o.Select(x => D(x[5])).ToArray(), o.Select(x => D(x[6])).ToArray(),
                o.Select(x => D(x[7])).ToArray(), o.Select(x => D(x[8])).ToArray(), o.Select(x => I(x[9])).ToArray(), o.Select(x => D(x[10])).ToArray(),
                o.Select(x => D(x[11])).ToArray(), o.Select(x => Epoch.AddSeconds(long.Parse(x[12], Inv))).ToArray());
            return "done";
        }

        /// <summary>
        /// UpdateParams hwnd WindowPriceMin=1.08 WindowPriceMax=1.09 (doubles) or UpdateParams hwnd WindowCount=2 (ints).
        /// </summary>
        private static string UpdateParams(string[] a)
        {
            var pairs = a.Skip(1).Select(x => x.Split('=')).ToArray();
            var ids = pairs.Select(x => (SmartOrdersParams)Enum.Parse(typeof(SmartOrdersParams), x[0])).ToArray();
            if (ids.All(x => x == SmartOrdersParams.WindowCount))
                Bridge.UpdateParams(H(a[0]), ids, pairs.Select(x => I(x[1])).ToArray());
            else
                Bridge.UpdateParams(H(a[0]), ids, pairs.Select(x => D(x[1])).ToArray());
            return "done";
        }

        private static int I(string s) { return int.Parse(s, Inv); }
        private static double D(string s) { return double.Parse(s, Inv); }
        private static IntPtr H(string s)
        {
            return new IntPtr(s.StartsWith("0x") ? long.Parse(s.Substring(2), NumberStyles.HexNumber) : long.Parse(s, Inv));
        }
        private static string Cut(string s, int length) { return s != null && s.Length > length ? s.Substring(0, length) : s; }

        private static List<string> Split(string line)
        {
            var result = new List<string>();
            int i = 0;
            while (i < line.Length)
            {
                if (char.IsWhiteSpace(line[i])) { i++; continue; }
                if (line[i] == '"')
                {
                    int end = line.IndexOf('"', i + 1);
                    if (end < 0) end = line.Length;
                    result.Add(line.Substring(i + 1, end - i - 1));
                    i = end + 1;
                }
                else
                {
                    int end = i;
                    while (end < line.Length && !char.IsWhiteSpace(line[end])) end++;
                    var token = line.Substring(i, end - i);
                    result.Add(token == "-" ? null : token);
                    i = end;
                }
            }
            return result;
        }
    }
}
