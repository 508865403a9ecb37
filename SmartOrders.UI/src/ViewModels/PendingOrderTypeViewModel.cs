using SmartOrders.Enums;
using SmartOrders.MT4;

namespace SmartOrders.UI.ViewModels
{
    /// <summary>
    /// Pending order kind offered in the panel's combo box. The two shared instances are compared
    /// by reference, and the label is the description of the PendingType with the same value.
    /// </summary>
    public class PendingOrderTypeViewModel
    {
        public static readonly PendingOrderTypeViewModel Limit = new PendingOrderTypeViewModel(PendingOrderType.Limit);
        public static readonly PendingOrderTypeViewModel Stop = new PendingOrderTypeViewModel(PendingOrderType.Stop);

        public PendingOrderType OrderType { get; private set; }

        private PendingOrderTypeViewModel(PendingOrderType orderType)
        {
            OrderType = orderType;
        }

        public override string ToString()
        {
            return ((PendingType)OrderType).GetDescription();
        }
    }
}
