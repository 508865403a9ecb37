/*
 * String keys for order properties, advanced-order settings and close options; each value is a
 * camel-case text key.
 */
namespace SmartOrders.Orders
{
    public static class OrderConstants
    {
        public const string InstrumentName = "instrumentName";
        public const string LotSize = "lotSize";
        public const string Rate = "rate";
        public const string StopLoss = "stopLoss";
        public const string TakeProfit = "takeProfit";
        public const string PositionType = "positionType";
        public const string PendingType = "pendingType";
        public const string OrderCondition = "orderCondition";
        public const string OrderType = "orderType";
        public const string OrderName = "orderName";
        public const string FirstOrder = "firstOrder";
        public const string SecondOrder = "secondOrder";
        /// <summary>
        /// IsRunning maps to the text "activated", so anything that looks this key up by text must
        /// use "activated".
        /// </summary>
        public const string IsRunning = "activated";
        /// <summary>
        /// The text keeps lowercase "ordername", and a key with different casing would be a
        /// different string.
        /// </summary>
        public const string UserChangedOrdername = "userChangedOrdername";
        public const string ID = "id";

        public const string AdvancedOrderType = "advancedOrderType";

        public const string CloseTime = "closeTime";
        public const string CloseAmount = "closeAmount";
        public const string AmountCondition = "amountCondition";
        /// <summary>
        /// The plural and singular close-target keys differ only by a trailing "s".
        /// </summary>
        public const string OrdersToClose = "ordersToClose";
        public const string OrderToClose = "orderToClose";

        public const string CloseAll = "closeAll";
        public const string CloseAllMarket = "closeAllMarket";
        public const string CloseAllPending = "closeAllPending";
    }
}
