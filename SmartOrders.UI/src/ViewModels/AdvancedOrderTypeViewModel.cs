/*
 * Wraps an AdvancedOrderType so it can be listed and picked in the UI. Its text is the type's long
 * description, and two wrappers are equal when they wrap the same type.
 */
using System;
using System.Windows.Controls;

namespace SmartOrders.UI.ViewModels
{
    public class AdvancedOrderTypeViewModel : IEquatable<AdvancedOrderTypeViewModel>
    {
        public AdvancedOrderType Type { get; private set; }

        public AdvancedOrderTypeViewModel(AdvancedOrderType type)
        {
            Type = type;
        }

        public override string ToString()
        {
            return Type.GetLongDescription();
        }

        public override bool Equals(object obj)
        {
            if(obj is AdvancedOrderTypeViewModel)
                return Equals((AdvancedOrderTypeViewModel)obj);
            return false;
        }

        public bool Equals(AdvancedOrderTypeViewModel obj)
        {
            return this.Type == obj.Type;
        }

        /// <summary>
        /// Hashes by the enum's underlying integer, which agrees with Equals because both use only
        /// Type.
        /// </summary>
        public override int GetHashCode()
        {
            return (int)Type;
        }
    }
}
