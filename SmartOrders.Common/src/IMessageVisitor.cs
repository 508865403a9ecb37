/*
 * Declares a visitor with one method for each message kind it handles.
 */
using SmartOrders.Messages;

namespace SmartOrders
{
    public interface IMessageVisitor
    {
        void VisitWindowMessage(WindowMessage message);
        void VisitRefreshMessage(RefreshMessage message);
    }
}
