using System;
using SmartOrders.MT4;

namespace SmartOrders.UI.Model
{
    public class OrderExecutorHelper
    {
        private readonly ICommandManager commandManager;

        public OrderExecutorHelper(ICommandManager commandManager)
        {
            this.commandManager = commandManager;
        }

        /// <summary>
        /// Thin pass-through that fixes the slippage argument to 0 and passes no comment, the panel's
        /// magic number and no expiration.
        /// </summary>
        public int SendOrder(string instrumentName, OrderCommand orderCommand, decimal size,
            decimal pendingEntryPrice, int stopLoss, int takeProfit, SlTpUnit slTpUnit)
        {

            return commandManager.OrderSend(instrumentName, orderCommand, size, pendingEntryPrice, 0, stopLoss, takeProfit, slTpUnit, null, (int)MagicNumber.SmartOrders, DateTime.MinValue);
        }
    }
}
