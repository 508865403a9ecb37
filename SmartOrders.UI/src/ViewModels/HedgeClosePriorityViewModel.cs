/*
 * Wraps a HedgeClosePriority for display in a list. The label comes from the enum's
 * GetDescription, and equality and hash use only the enum value, so new wrappers match existing
 * items.
 */
using System;

namespace SmartOrders.UI.ViewModels
{
    public class HedgeClosePriorityViewModel : IEquatable<HedgeClosePriorityViewModel>
    {
        public HedgeClosePriority Unit { get; private set; }

        public HedgeClosePriorityViewModel(HedgeClosePriority unit)
        {
            Unit = unit;
        }

        public override string ToString()
        {
            return Unit.GetDescription();
        }

        public override bool Equals(object obj)
        {
            if (obj is HedgeClosePriorityViewModel)
                return Equals((HedgeClosePriorityViewModel)obj);
            else
                return false;
        }

        public bool Equals(HedgeClosePriorityViewModel obj)
        {
            return Unit == obj.Unit;
        }

        public override int GetHashCode()
        {
            return (int)Unit;
        }
    }
}
