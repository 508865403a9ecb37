/*
 * Executor with no offsetting logic. SendOrder issues exactly one order through the helper with
 * the given arguments and never reads instrumentInfo. It returns that one command id with a plan
 * that flags neither side.
 */
using SmartOrders.MT4;

namespace SmartOrders.UI.Model
{
    public class SimpleOrderExecutor : OrderExecutor
    {
        public SimpleOrderExecutor(ICommandManager commandManager) : base(commandManager)
        {
        }

        public override int[] SendOrder(string instrumentName, InstrumentInfo instrumentInfo, OrderCommand orderCommand,
            decimal size, decimal pendingEntryPrice, int stopLoss, int takeProfit, SlTpUnit slTpUnit, out OrderExecutionPlan execPlan)
        {
            var ret = new[]
            {
                execHelper.SendOrder(instrumentName, orderCommand, size, pendingEntryPrice, stopLoss, takeProfit, slTpUnit)
            };

            execPlan = new OrderExecutionPlan(false, false);

            return ret;
        }
        
    }
}
