/*
 * Wraps a native chart window handle so that two wrappers compare and hash by handle value rather
 * than by reference, which lets them serve as dictionary keys or be compared with ==. The wrapper
 * also converts implicitly back to IntPtr, and a null wrapper becomes IntPtr.Zero.
 */
using NLog;
using System;

namespace SmartOrders
{
    public class ChartHandle : IEquatable<ChartHandle>
    {
        private IntPtr handle;

        public IntPtr Handle
        {
            get { return handle; }
        }

        public ChartHandle(IntPtr chartHandle)
        {
            handle = chartHandle;
        }

        public bool Equals(ChartHandle other)
        {
            // This == goes to the overloaded operator, which checks null with ReferenceEquals, so
            // it does not recurse.
            if (other == null) return false;
            return (this.handle == other.handle);
        }

        public override bool Equals(object obj)
        {
            ChartHandle objAsChart = obj as ChartHandle;
            if (objAsChart == null)
                return false;
            else
                return Equals(objAsChart);
        }

        public override Int32 GetHashCode()
        {
            return handle.GetHashCode();
        }

        public override string ToString()
        {
            return handle.ToString();
        }

        public static bool operator ==(ChartHandle left, ChartHandle right)
        {
            // ReferenceEquals is needed here because == on ChartHandle would call this operator
            // again.
            if (Object.ReferenceEquals(left, null) && Object.ReferenceEquals(right, null))
                return true;
            if (Object.ReferenceEquals(left, null) || Object.ReferenceEquals(right, null))
                return false;

            return (left.handle == right.handle);
        }

        public static bool operator !=(ChartHandle left, ChartHandle right)
        {
            return !(left == right);
        }

        public static implicit operator IntPtr(ChartHandle h) 
        {
            // A null wrapper yields IntPtr.Zero instead of throwing, so native calls receive a
            // null handle.
            if (h == null) return IntPtr.Zero;
            return h.handle;
        }

        public static ChartHandle FromIntPtr(IntPtr chartHandle)
        {
            return new ChartHandle(chartHandle);
        }

        private static readonly NLog.Logger log = LogManager.GetCurrentClassLogger();
    }
}
