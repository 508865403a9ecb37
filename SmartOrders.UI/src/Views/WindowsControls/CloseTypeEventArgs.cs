using System;

namespace SmartOrders.UI.Views.WindowsControls
{
    /// <summary>
    /// Carries the close type chosen in a close button's list.
    /// </summary>
    public class CloseTypeEventArgs : EventArgs
    {
        public CloseType Type { get; private set; }

        public CloseTypeEventArgs(CloseType type)
        {
            Type = type;
        }
    }
}
