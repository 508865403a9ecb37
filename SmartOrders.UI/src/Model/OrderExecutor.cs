/*
 * Base class for order executors. The constructor keeps the command manager and wraps it in an
 * OrderExecutorHelper. Each subclass's SendOrder returns the ids of the commands it issued, plus
 * an OrderExecutionPlan through the out parameter.
 */
using NLog;
using SmartOrders.MT4;

namespace SmartOrders.UI.Model
{
    public abstract class OrderExecutor
    {
        protected ICommandManager commandManager;
        protected OrderExecutorHelper execHelper;

        public abstract int[] SendOrder(string instrumentName, InstrumentInfo instrumentInfo, OrderCommand orderCommand, decimal size,
            decimal pendingEntryPrice, int stopLoss, int takeProfit, SlTpUnit slTpUnit, out OrderExecutionPlan execPlan);

        public OrderExecutor(ICommandManager commandManager)
        {
            this.commandManager = commandManager;
            execHelper = new OrderExecutorHelper(commandManager);
        }
    }
}
