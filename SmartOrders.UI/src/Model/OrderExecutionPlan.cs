/*
 * Immutable pair of flags that an executor returns with its command ids, one for buy commands and
 * one for sell commands.
 */
namespace SmartOrders.UI.Model
{
    public class OrderExecutionPlan
    {
        public bool DisableBuyCommands { get; private set; }
        public bool DisableSellCommands { get; private set; }

        public OrderExecutionPlan(bool disableBuy, bool disableSell)
        {
            DisableBuyCommands = disableBuy;
            DisableSellCommands = disableSell;
        }
    }
}
