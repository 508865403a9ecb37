/*
 * Error is zero, so an unset CommandProcessState defaults to Error.
 */
namespace SmartOrders.UI.Model
{
    public enum CommandProcessState
    {
        Error = 0,
        Ready = 1,
        WaitingForCommands = 2,
        WaitingForOrders = 3
    }
}
