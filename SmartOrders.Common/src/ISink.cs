namespace SmartOrders
{
    /// <summary>
    /// Marks a receiver of provider notifications (commands, instruments, orders, charts); the
    /// sink managers register sinks under this constraint.
    /// </summary>
    public interface ISink
    {
    }
}
