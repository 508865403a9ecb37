/*
 * Lists three layout modes; Default has the value zero, so it is the default.
 */
using System.Windows.Controls;
using System.Windows.Threading;
using SmartOrders.UI.ViewModels;
using SmartOrders.Utils;

namespace SmartOrders.UI.Views.Controls
{
    public enum LayoutMode
    {
        Default,
        Preview,
        Mailbox
    }
}
