/*
 * Parameter objects for creating advanced orders. The base records the order type, and
 * OcoParameters fixes it to OneCancelsTheOther while carrying an instrument name.
 */
namespace SmartOrders.Orders
{
    public class AdvancedOrderParameters
    {
        public AdvancedOrderParameters(AdvancedOrderType orderType)
        {
            OrderType = orderType;
        }

        public AdvancedOrderType OrderType { get; private set; }
    }

    #region OCO parameters

    /// <summary>
    /// OCO data interchange class.
    /// </summary>
    public class OcoParameters : AdvancedOrderParameters
    {
        string instrument;

        public OcoParameters(string instrument)
            : base(AdvancedOrderType.OneCancelsTheOther)
        {
            Instrument = instrument;
        }

        public string Instrument
        {
            get { return instrument; }
            // A null assignment is ignored and keeps the current value, so a null passed to the
            // constructor leaves Instrument null.
            set 
            {
                if (value != null)
                    instrument = value;
            }
        }
    }
    #endregion
}
