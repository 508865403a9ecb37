/*
 * Carries one text value, fixed at construction, with optional sender and target objects.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace SmartOrders.UI.Messages
{
    public class RunningOrderClickMessage : ObservableObject
    {
        public RunningOrderClickMessage(string text)
        {
            Text = text;
        }

        /// <summary>
        /// The text comes before the sender here, the reverse of the order in the state messages'
        /// overloads.
        /// </summary>
        public RunningOrderClickMessage(string text, object sender)
        {
            Sender = sender;
            Text = text;
        }

        public RunningOrderClickMessage(string text, object sender, object target)
        {
            Sender = sender;
            Target = target;
            Text = text;
        }

        public object Sender { get; }

        public object Target { get; }

        public string Text { get; private set; }
    }
}
