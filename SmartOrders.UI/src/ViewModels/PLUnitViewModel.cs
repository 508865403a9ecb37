using System;

namespace SmartOrders.UI.ViewModels
{
    /// <summary>
    /// P/L unit option, matched by enum value, with its label taken from the enum's description.
    /// </summary>
    public class PLUnitViewModel : IEquatable<PLUnitViewModel>
    {
        public PLUnit Unit { get; private set; }

        public PLUnitViewModel(PLUnit unit)
        {
            Unit = unit;
        }

        public override string ToString()
        {
            return Unit.GetDescription();
        }

        public override bool Equals(object obj)
        {
            if (obj is PLUnitViewModel)
                return Equals((PLUnitViewModel)obj);
            else
                return false;
        }

        public bool Equals(PLUnitViewModel obj)
        {
            return Unit == obj.Unit;
        }

        public override int GetHashCode()
        {
            return (int)Unit;
        }
    }
}
