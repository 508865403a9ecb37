/*
 * Reports an open or closed state with optional sender and target objects.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace SmartOrders.UI.Messages
{
    public class WindowSettingsStateMessage : ObservableObject
    {
        public WindowSettingsStateMessage(bool isOpen)
        {
            IsOpen = isOpen;
        }

        public WindowSettingsStateMessage(object sender, bool isOpen)
        {
            Sender = sender;
            IsOpen = isOpen;
        }

        public WindowSettingsStateMessage(object sender, object target, bool isOpen)
        {
            Sender = sender;
            Target = target;
            IsOpen = isOpen;
        }

        /// <summary>
        /// Both stay null when the one-argument constructor is used.
        /// </summary>
        public object Sender { get; }

        public object Target { get; }

        public bool IsOpen { get; private set; }
    }
}
