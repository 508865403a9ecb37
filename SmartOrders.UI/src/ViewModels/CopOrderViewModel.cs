/*
 * Copies the fields of one Meta4Order into read-only properties in the constructor and builds
 * display text from them. FullObjectDescription joins OrderIdDescription and ObjectDescription,
 * and ToMeta4Order turns the copy back into a Meta4Order for the close request. The id-based
 * Equals is what lets Contains and Remove in CloseOnParamViewModel match a fresh copy against one
 * already chosen.
 */
using SmartOrders.MT4;
using System;

namespace SmartOrders.UI.ViewModels
{
    /// <summary>
    /// Display snapshot of one Meta4Order, compared by OrderId alone. Two snapshots of the same
    /// order are equal even if lots or price differ.
    /// </summary>
    public class CopOrderViewModel : IEquatable<CopOrderViewModel>
    {
        public CopOrderViewModel(Meta4Order meta4Order)
        {
            this.OrderId            = meta4Order.Order;
            this.Instrument         = meta4Order.Symbol;
            this.Volume             = meta4Order.Lots;
            this.Type               = meta4Order.Type;
            // Both descriptions are read once here from Type, so later reads of these properties
            // do not call the description helpers again.
            this.ShortTypeDescription    = meta4Order.Type.GetDescription();
            this.LongTypeDescription    = meta4Order.Type.GetLongDescription();
            this.Price              = meta4Order.OpenPrice;
        }

        public int OrderId { get; private set; }
        public string Instrument { get; private set; }
        public decimal Volume { get; private set; }
        public OrderCommand Type { get; private set; }
        public string ShortTypeDescription { get; private set; }
        public string LongTypeDescription { get; private set; }
        public decimal Price { get; private set; }

        public string OrderIdDescription
        {
            get
            {
                return "#" + OrderId.ToString();
            }
        }

        public string ObjectDescription
        {
            get
            {
                // The leading space separates this text from the "#id" prefix in
                // FullObjectDescription. The numbers use the current culture, not the custom pl-PL
                // format of the close-on view.
                return " " + LongTypeDescription + " " + Volume.ToString() + " " + Instrument + " " + Price.ToString();
            }
        }

        public string FullObjectDescription
        {
            get
            {
                return OrderIdDescription + ObjectDescription;
            }
        }

        public Meta4Order ToMeta4Order()
        {
            return new Meta4Order(Instrument, OrderId, Type, Volume, Price, 0, 0, 0, 0, 0, 0, 0, DateTime.MinValue);
        }

        public bool Equals(CopOrderViewModel obj)
        {
            // A null argument would throw here.
            return OrderId == obj.OrderId;
        }

        public override bool Equals(object obj)
        {
            var other = obj as CopOrderViewModel;
            // The as-cast yields null for null or for another type, so these return false before
            // the typed Equals is reached.
            return other != null && Equals(other);
        }

        /// <summary>
        /// The id is used as the hash, consistent with Equals.
        /// </summary>
        public override int GetHashCode()
        {
            return OrderId;
        }
    }
}
