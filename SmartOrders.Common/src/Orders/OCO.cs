/*
 * Pair of order legs of type OneCancelsTheOther, with the type fixed by the constructor. Lookups
 * find a leg or its partner by leg ID. Clear stops the pair and zeroes both IDs, which OcoState
 * reads as finished.
 */
#nullable enable
namespace SmartOrders.Orders
{
    public class OCO : AdvancedOrder
    {
        private OrderData firstOrder;
        private OrderData secondOrder;

        public OrderData FirstOrder
        {
            get { return firstOrder; }
        }

        public OrderData SecondOrder
        {
            get { return secondOrder; }
        }

        /// <summary>
        /// The first leg is checked first, so if both legs share an id the first one wins, and no
        /// match gives null. GetOrderData behaves the same way.
        /// </summary>
        public OrderData? GetOrderById(int id)
        {
            if (FirstOrder.ID == id)
                return FirstOrder;
            if (SecondOrder.ID == id)
                return SecondOrder;
            return null;
        }

        public OCO() : this(null, null) { }

        public OCO(OrderData? fOrder, OrderData? sOrder)
        {
            firstOrder = fOrder;
            secondOrder = sOrder;
            this.AdvancedOrderType = AdvancedOrderType.OneCancelsTheOther;
        }

        /// <summary>
        /// Returns 0 when id matches neither leg. After Clear both IDs are 0, so asking for 0
        /// returns the second leg's 0.
        /// </summary>
        public int GetOtherOrderId(int id)
        {
            if (firstOrder.ID == id)
                return secondOrder.ID;
            if (secondOrder.ID == id)
                return firstOrder.ID;
            return 0;
        }

        public OrderData? GetOrderData(int id)
        {
            if (firstOrder.ID == id)
                return firstOrder;
            if (secondOrder.ID == id)
                return secondOrder;
            return null;
        }

        public void Clear()
        {
            IsRunning = false;

            firstOrder.ID = 0;
            secondOrder.ID = 0;
        }

        /// <summary>
        /// Clones both legs so that later edits to this pair do not touch the source's OrderData.
        /// </summary>
        public override void DeepCopyFrom(AdvancedOrder ao)
        {
            base.DeepCopyFrom(ao);

            OCO? oco = (OCO)ao;
            if (oco is null) return;

            firstOrder = oco.FirstOrder.DeepClone();
            secondOrder = oco.SecondOrder.DeepClone();
        }

        public override string ToString()
        {
            return "\n" + firstOrder.ToString() + "\n" + secondOrder.ToString();
        }
    }
}
