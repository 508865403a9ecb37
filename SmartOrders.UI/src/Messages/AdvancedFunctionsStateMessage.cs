/*
 * Reports an open or closed state, optionally with the sender and an intended target object.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace SmartOrders.UI.Messages
{
    public class AdvancedFunctionsStateMessage : ObservableObject
    {
        public AdvancedFunctionsStateMessage(bool isOpen)
        {
            IsOpen = isOpen;
        }

        public AdvancedFunctionsStateMessage(object sender, bool isOpen)
        {
            Sender = sender;
            IsOpen = isOpen;
        }

        public AdvancedFunctionsStateMessage(object sender, object target, bool isOpen)
        {
            Sender = sender;
            Target = target;
            IsOpen = isOpen;
        }

        /// <summary>
        /// Sender and Target stay null when a constructor without them is used, so receivers that
        /// filter on them must allow for null.
        /// </summary>
        public object Sender { get; }

        public object Target { get; }

        public bool IsOpen { get; private set; }
    }
}
