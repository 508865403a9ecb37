/*
 * Position direction: Long is labelled BUY (0) and Short SELL (1).
 */
using System.ComponentModel;

namespace SmartOrders.Enums;

public enum PositionType
{
    [Description("BUY")] Long = 0,
    [Description("SELL")] Short = 1
}
