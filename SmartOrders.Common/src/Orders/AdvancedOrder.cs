/*
 * Common state for advanced orders: id, running and modified flags, name, whether the user renamed
 * it, and the order type, which only derived classes may set. Equality uses ID, IsRunning and
 * AdvancedOrderType, while the hash uses ID alone. Derived orders override DeepCopyFrom, call the
 * base version first and then copy their own fields.
 */
using SmartOrders.Data;
using System;

#nullable enable
namespace SmartOrders.Orders
{
    /// <summary>
    /// Base class for more complex/advanced orders implementations.
    /// </summary>
    public abstract class AdvancedOrder : IEquatable<AdvancedOrder>
    {
        long id;

        bool isRunning;
        bool isModified;

        bool userChangedOrderName = false;

        AdvancedOrderType advancedOrderType;

        string orderName;

        /// <summary>
        /// The setters assign only when the value differs and do nothing else on change, so each
        /// behaves like a plain assignment.
        /// </summary>
        public bool IsRunning
        {
            get { return isRunning; }
            set
            {
                if (isRunning != value)
                {
                    isRunning = value;
                }
            }
        }
        public bool IsModified
        {
            get { return isModified; }
            set
            {
                if (isModified != value)
                {
                    isModified = value;
                }
            }
        }

        public long ID
        {
            get { return id; }
            set
            {
                if (id != value)
                {
                    id = value;
                }
            }
        }

        public string OrderName
        {
            get { return orderName; }
            set
            {
                if (orderName != value)
                {
                    orderName = value;
                }
            }
        }

        public AdvancedOrderType AdvancedOrderType
        {
            get { return advancedOrderType; }
            protected set
            {
                if (advancedOrderType != value)
                {
                    advancedOrderType = value;
                }
            }
        }

        public bool UserChangedOrderName
        {
            get { return userChangedOrderName; }
            set
            {
                if (userChangedOrderName != value)
                    userChangedOrderName = value;
            }
        }

        /// <summary>
        /// Goes through the property setters, so the protected AdvancedOrderType setter is
        /// reachable here. Every copied value is a value type or a string, so no mutable state is
        /// shared with the source.
        /// </summary>
        public virtual void DeepCopyFrom(AdvancedOrder ao)
        {
            IsRunning = ao.IsRunning;
            IsModified = ao.IsModified;
            ID = ao.ID;
            OrderName = ao.OrderName;
            UserChangedOrderName = ao.UserChangedOrderName;
            AdvancedOrderType = ao.AdvancedOrderType;
        }

        public override string ToString()
        {
            return "-- " + OrderName + " #" + ID.ToString() + " " + IsRunning.ToString() + "[" + AdvancedOrderType.ToString() + "]";
        }

        /// <summary>
        /// OrderName, IsModified and UserChangedOrderName are ignored here, so two orders with the
        /// same ID, running state and type are equal even when their names differ.
        /// </summary>
        public bool Equals(AdvancedOrder? other)
        {
            if (other is null) return false;
            else if (this.ID == other.ID && this.IsRunning == other.IsRunning && this.AdvancedOrderType == other.AdvancedOrderType)
                return true;
            return false;
        }

        /// <summary>
        /// The hash depends only on id, which keeps equal orders hashing alike. Because ID is
        /// settable, changing it while the order sits in a hashed collection leaves the order under
        /// its old hash.
        /// </summary>
        public override int GetHashCode()
        {
            return this.id.GetHashCode();
        }

        public override bool Equals(object? obj)
        {
            AdvancedOrder? ao = obj as AdvancedOrder;
            if (ao != null)
            {
                return Equals(ao);
            }
            else
            {
                return false;
            }
        }
    }
}
