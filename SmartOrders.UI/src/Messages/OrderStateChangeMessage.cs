/*
 * Reports whether an order is running, optionally from a known sender.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace SmartOrders.UI.Messages
{
    public class OrderStateChangeMessage : ObservableObject
    {
        public object Sender { get; }

        /// <summary>
        /// Unlike Sender, IsRunning has a public setter, so any holder of the message can change
        /// it.
        /// </summary>
        public bool IsRunning { get; set; }

        public OrderStateChangeMessage(object sender, bool isRunning)
        {
            Sender = sender;
            IsRunning = isRunning;
        }

        public OrderStateChangeMessage(bool isRunning)
        {
            IsRunning = isRunning;
        }
    }
}
