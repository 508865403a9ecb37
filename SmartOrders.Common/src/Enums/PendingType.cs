/*
 * Two pending-order kinds, each carrying an uppercase Description label.
 */
using System.ComponentModel;

namespace SmartOrders.Enums;

public enum PendingType
{
    [Description("LIMIT")] Limit,
    [Description("STOP")] Stop
}
