/*
 * Messages dispatched by double dispatch: each subclass's Visit calls the matching visitor method,
 * so handlers pick the message type without casts. RefreshMessage carries either an order id or a
 * save-config flag. WindowMessage carries a caption, text, success flag, icon and receiver.
 */
using SmartOrders.Data;
using SmartOrders.Enums;

#nullable enable
namespace SmartOrders.Messages
{
    public abstract class Message
    {
        public abstract void Visit(IMessageVisitor visitor);
    }

    public class RefreshMessage : Message
    {
        public long OrderID { get; set; }
        public bool SaveConfig { get; set; }

        /// <summary>
        /// Each constructor sets one value and leaves the other at its default, so OrderID stays 0
        /// or SaveConfig stays false.
        /// </summary>
        public RefreshMessage(long orderId)
        {
            OrderID = orderId;
        }

        public RefreshMessage(bool saveConfig)
        {
            SaveConfig = saveConfig;
        }

        public override void Visit(IMessageVisitor visitor)
        {
            visitor.VisitRefreshMessage(this);
        }
    }

    public class WindowMessage : Message
    {
        public WindowMessage(string caption, string text, bool successful, MessageReceiver messageReceiver, NotifyIcon notifyIcon = NotifyIcon.Success)
        {
            Caption = caption;
            Text = text;
            Successful = successful;
            NotifyIcon = notifyIcon;
            MessageReceiver = messageReceiver;
        }

        public string Caption { get; set; }

        public string Text { get; set; }

        public bool Successful { get; set; }

        public NotifyIcon NotifyIcon { get; set; }

        public MessageReceiver MessageReceiver { get; set; }

        public override void Visit(IMessageVisitor visitor)
        {
            visitor.VisitWindowMessage(this);
        }
    }
}
