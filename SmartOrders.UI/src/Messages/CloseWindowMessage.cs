/*
 * Signals a close request that carries no data besides an optional sender and target, both null
 * unless passed in.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace SmartOrders.UI.Messages
{
    public class CloseWindowMessage : ObservableObject
    {
        public CloseWindowMessage()
        {
        }

        public CloseWindowMessage(object sender)
        {
            Sender = sender;
        }

        public CloseWindowMessage(object sender, object target)
        {
            Sender = sender;
            Target = target;
        }

        public object Sender { get; }

        public object Target { get; }
    }
}
