/*
 * Sends a buy or sell order that first offsets open orders in the opposite direction instead of
 * holding both sides. SendOrder reads the symbol's open buy and sell orders from the orders
 * provider, sorted by HedgeClosePriority, and sums long and short lots. If nothing on the opposite
 * side is open, it sends one order of the full size. Otherwise CloseOrdersOfSize closes opposite
 * orders, fully or in part, in sorted order, and only the remainder is sent as a new order. The
 * returned ids list the close commands first, then the new order if one was sent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NLog;
using SmartOrders.MT4;

namespace SmartOrders.UI.Model
{
    public class PreventHedgeOrderExecutor : OrderExecutor
    {
        /// <summary>
        /// Decides which opposite orders are closed first. The constructor sets it to
        /// MostProfitableFirst, and a value outside the four handled cases makes GetSortedOrders
        /// throw NotImplementedException.
        /// </summary>
        public HedgeClosePriority HedgeClosePriority { get; set; }
        private IOrdersProvider ordersProvider;

        
        public PreventHedgeOrderExecutor(ICommandManager commandManager, IOrdersProvider ordersProvider) :
            base(commandManager)
        {
            this.ordersProvider = ordersProvider;

            this.HedgeClosePriority = HedgeClosePriority.MostProfitableFirst;
        }

        public override int[] SendOrder(string instrumentName, InstrumentInfo instrumentInfo, OrderCommand orderCommand,
            decimal size, decimal pendingEntryPrice, int stopLoss, int takeProfit, SlTpUnit slTpUnit,
            out OrderExecutionPlan execPlan)
        {
            if (instrumentName == null)
                throw new ArgumentNullException("instrumentName");

            if (orderCommand != OrderCommand.Buy && orderCommand != OrderCommand.Sell)
                throw new ArgumentException("Order command must be buy or sell for non-hedge mode", "orderCommand");

            var sortedOrders = GetSortedOrders(instrumentName, HedgeClosePriority);

            decimal position;
            decimal longPosition;
            decimal shortPosition;
            AggregatePosition(sortedOrders, out position, out longPosition, out shortPosition);

            var sizeLeft = size;
            List<int> commandIds = new List<int>();

            decimal oppositePosition = 0;
            OrderCommand oppositeCmd = OrderCommand.Buy;
            if (orderCommand == OrderCommand.Buy)
            {
                // close only short positions
                oppositeCmd = OrderCommand.Sell;
                oppositePosition = shortPosition;

                // This plan is kept only when nothing opposite needs closing; the closing path
                // replaces it with both flags set.
                execPlan = new OrderExecutionPlan(false, true);
            }
            else if (orderCommand == OrderCommand.Sell)
            {
                // close only long positions
                oppositeCmd = OrderCommand.Buy;
                oppositePosition = longPosition;

                execPlan = new OrderExecutionPlan(true, false);
            }
            else
            {
                throw new InvalidOperationException();
            }

            if (oppositePosition == 0)
            {
                int commandId = execHelper.SendOrder(instrumentName, orderCommand, size, pendingEntryPrice, stopLoss, takeProfit, slTpUnit);

                return new int[] { commandId };
            }

            // Keeps only opposite-side orders and preserves the priority order from
            // GetSortedOrders.
            sortedOrders = FilterOrdersByCmd(sortedOrders, oppositeCmd);

            // Example: a buy of 1.5 lots against shorts of 0.4 and 0.8 lots closes 0.4, then 0.8,
            // and leaves sizeLeft at 0.3.
            CloseOrdersOfSize(sortedOrders, ref sizeLeft, commandIds);

            if (sizeLeft > 0)
            {
                // The remainder is sent with pending entry price 0 rather than pendingEntryPrice;
                // stop loss, take profit and their unit are passed unchanged.
                int commandId = execHelper.SendOrder(instrumentName, orderCommand, sizeLeft, 0, stopLoss, takeProfit, slTpUnit);

                commandIds.Add(commandId);
            }

            execPlan = new OrderExecutionPlan(true, true);

            return commandIds.ToArray();
        }

        private void CloseOrdersOfSize(Meta4Order[] orders, ref decimal sizeLeft, List<int> commandList)
        {
            for (int i = 0; i < orders.Length; i++)
            {
                var order = orders[i];
                // Once the requested size is used up, the loop returns and later orders stay open.
                // An order larger than the remainder is closed only in part.
                if (sizeLeft == 0) return;

                decimal sizeToClose = Math.Min(sizeLeft, order.Lots);
                sizeLeft -= sizeToClose;

                var commandId = commandManager.CloseOrder(order.Order, sizeToClose, order.Symbol, false);

                commandList.Add(commandId);
            }
        }

        private Meta4Order[] GetSortedOrders(string symbol, HedgeClosePriority closePriority)
        {
            // Orders of any type other than buy or sell are dropped here, so both the lot totals
            // and the close candidates count only buy and sell orders.
            var mOrders = ordersProvider.GetOrders(symbol)
                .Where(o => o.Type == OrderCommand.Sell || o.Type == OrderCommand.Buy);
            // sort orders so the first to close is closed first
            switch (closePriority)
            {
                case HedgeClosePriority.MostProfitableFirst:
                    mOrders = mOrders.OrderByDescending(o => o.Profit);
                    break;
                case HedgeClosePriority.LeastProfitableFirst:
                    mOrders = mOrders.OrderBy(o => o.Profit);
                    break;
                case HedgeClosePriority.OldestFirst:
                    // Ascending open time puts the oldest order first; ties
                    // go to the higher profit.
                    mOrders = mOrders.OrderBy(o => o.OpenTime).ThenByDescending(o => o.Profit);
                    break;
                case HedgeClosePriority.SmallestFirst:
                    mOrders = mOrders.OrderBy(o => o.Lots).ThenByDescending(o => o.Profit);
                    break;
                default:
                    throw new NotImplementedException();
            }

            return mOrders.ToArray();
        }


        private Meta4Order[] FilterOrdersByCmd(Meta4Order[] orders, OrderCommand cmd)
        {
            if (!cmd.IsMarket())
                throw new ArgumentException("cmd");

            return orders.Where(o => o.Type == cmd).ToArray();
        }

        private void AggregatePosition(Meta4Order[] orders, out decimal position, out decimal longPosition,
            out decimal shortPosition)
        {
            // position holds net lots, with buys adding and sells subtracting. Example: buys of
            // 1.0 and sells of 0.4 give position 0.6, long 1.0 and short 0.4.
            shortPosition = longPosition = position = 0;
            foreach (Meta4Order order in orders)
            {
                if (order.Type == OrderCommand.Buy)
                {
                    position += order.Lots;
                    longPosition += order.Lots;
                }
                else if (order.Type == OrderCommand.Sell)
                {
                    position -= order.Lots;
                    shortPosition += order.Lots;
                }
            }
        }
    }
}
