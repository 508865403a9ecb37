using CommunityToolkit.Mvvm.ComponentModel;

namespace SmartOrders.UI.Messages
{
    /// <summary>
    /// Broadcasts only whether any active order exists, without a count.
    /// </summary>
    public class ActiveOrdersExistMessage : ObservableObject
    {
        public ActiveOrdersExistMessage(bool activeOrdersExist) 
        {
            ActiveOrdersExist = activeOrdersExist;
        }
        /// <summary>
        /// The one-argument constructor leaves Sender and Target null.
        /// </summary>
        public ActiveOrdersExistMessage(bool activeOrdersExist, object sender) 
        {
            Sender = sender;
            ActiveOrdersExist = activeOrdersExist;
        }
        public ActiveOrdersExistMessage(bool activeOrdersExist, object sender, object target)
        {
            Sender = sender;
            Target = target;
            ActiveOrdersExist = activeOrdersExist;
        }

        /// <summary>
        ///    Gets the sender of the message.
        /// </summary>
        public object Sender { get; }

        /// <summary>Gets the intended target of the message.</summary>
        public object Target { get; }

        /// <summary>Gets information whether active orders exist in the terminal.</summary>
        public bool ActiveOrdersExist { get; private set; }
    }
}
