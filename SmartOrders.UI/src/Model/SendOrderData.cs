/*
 * Immutable bundle of every argument that OrderExecutor.SendOrder takes except the out plan, with
 * matching types, set once in the constructor. It lets a single send request be stored and passed
 * around as one object and later unpacked into a SendOrder call.
 */
using SmartOrders.MT4;

namespace SmartOrders.UI.Model
{
    public class SendOrderData
    {
        public string Symbol { get; private set; }
        public InstrumentInfo InstrumentInfo { get; private set; }
        public OrderCommand Command { get; private set; }
        public decimal Size { get; private set; }
        public decimal PendingEntryPrice { get; private set; }
        public int StopLoss { get; private set; }
        public int TakeProfit { get; private set; }
        public SlTpUnit SlTpUnit { get; private set; }

        public SendOrderData(string symbol, InstrumentInfo instrumentInfo, OrderCommand command,
            decimal size, decimal pendingEntryPrice, int stopLoss, int takeProfit, SlTpUnit slTpUnit)
        {
            Symbol = symbol;
            InstrumentInfo = instrumentInfo;
            Command = command;
            Size = size;
            PendingEntryPrice = pendingEntryPrice;
            StopLoss = stopLoss;
            TakeProfit = takeProfit;
            SlTpUnit = slTpUnit;
        }
    }
}
