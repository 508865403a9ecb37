/*
 * Mutable description of one order leg: instrument, ID, lots, prices, position type and pending
 * type. It has a deep clone that OCO uses to copy legs.
 */
using SmartOrders.Enums;
using System;

#nullable enable
namespace SmartOrders.Orders
{
    public class OrderData : IDeepCloneable<OrderData>, IDeepCloneable
    {
        public string? InstrumentName { get; set; }
        public int ID { get; set; }
        public decimal Lots { get; set; }
        public decimal OpenPrice { get; set; }
        public decimal StopLoss { get; set; }
        public decimal TakeProfit { get; set; }
        public PositionType PositionType { get; set; }
        public PendingType PendingType { get; set; }

        /// <summary>
        /// Sets only ID. The other members keep their defaults: a null instrument, zero amounts and
        /// each enum's zero value.
        /// </summary>
        public OrderData(int id)
        {
            this.ID = id;
        }

        public OrderData(string? instrumentName, int id, decimal lots, decimal openPrice, decimal stopLoss, decimal takeProfit, PositionType positionType, PendingType pendingType)
        {
            this.InstrumentName = instrumentName;
            this.ID = id;
            this.Lots = lots;
            this.OpenPrice = openPrice;
            this.StopLoss = stopLoss;
            this.TakeProfit = takeProfit;
            this.PositionType = positionType;
            this.PendingType = pendingType;
        }

        public override string ToString()
        {
            // The labels differ from the property names: Size shows Lots, OrderData Type shows
            // PositionType, and Condition shows PendingType.
            return string.Format("Instrument {0}. ID: {1}. Size: {2}. OpenPrice: {3}. OrderData Type: {4}. Condition: {5}. StopLoos: {6}. TakeProfit: {7}",
                InstrumentName,
                ID,
                Lots,
                OpenPrice,
                PositionType,
                PendingType,
                StopLoss,
                TakeProfit);

        }

        /// <summary>
        /// Builds a new instance from all eight properties. Since they are values or a string, the
        /// clone shares no mutable state with this one, and the non-generic interface method
        /// forwards here.
        /// </summary>
        public OrderData DeepClone()
        {
            return new OrderData(InstrumentName, ID, Lots, OpenPrice, StopLoss, TakeProfit, PositionType, PendingType);
        }

        object IDeepCloneable.DeepClone()
        {
            return this.DeepClone();
        }
    }
}
