/*
 * Requests loading of stored news and carries nothing besides an optional sender and target, both
 * null unless given.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace SmartOrders.UI.Messages
{
    public class LoadStoredNewsMessage : ObservableObject
    {
        public LoadStoredNewsMessage()
        {
        }

        public LoadStoredNewsMessage(object sender)
        {
            Sender = sender;
        }

        public LoadStoredNewsMessage(object sender, object target)
        {
            Sender = sender;
            Target = target;
        }

        public object Sender { get; }

        public object Target { get; }
    }
}
