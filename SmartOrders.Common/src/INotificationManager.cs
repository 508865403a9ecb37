/*
 * Declares notifications: OrderNotify takes the success flag and the two texts in the shape
 * GetNotificationText produces, and Notify shows a general message with a NotifyIcon.
 */
using SmartOrders.Data;

namespace SmartOrders
{
    /// <summary>
    /// NotificationManager interface.
    /// </summary>
    public interface INotificationManager
    {
        void Initialize(IWindowManager windowManager, IWindowConfig windowConfig);
        void OrderNotify(int orderId, bool success, string shortDescription, string longDescription);
        void Notify(NotifyIcon notifyIcon, string title, string description);
    }
}
