/*
 * Reports an open or closed state with optional sender and target objects; a constructor that
 * omits one of them leaves it null.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace SmartOrders.UI.Messages
{
    public class ArchiveNewsWindowStateMessage : ObservableObject
    {
        public ArchiveNewsWindowStateMessage(bool isOpen)
        {
            IsOpen = isOpen;
        }

        public ArchiveNewsWindowStateMessage(object sender, bool isOpen)
        {
            Sender = sender;
            IsOpen = isOpen;
        }

        public ArchiveNewsWindowStateMessage(object sender, object target, bool isOpen)
        {
            Sender = sender;
            Target = target;
            IsOpen = isOpen;
        }

        /// <summary>
        /// Only the three-argument constructor sets Target.
        /// </summary>
        public object Sender { get; }

        public object Target { get; }

        public bool IsOpen { get; private set; }
    }
}
