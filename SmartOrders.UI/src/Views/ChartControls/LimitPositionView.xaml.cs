/*
 * Names the two limit position view kinds, SL and TP; SL is the default value.
 */
using SmartOrders.Config;
using SmartOrders.Enums;
using SmartOrders.UI.Views.Controls;
using SmartOrders.Utils;
using System.Windows;
using System.Windows.Controls;

namespace SmartOrders.UI.Views.ChartControls
{
    public enum LimitPositionViewType
    {
        SL,
        TP
    }
}
