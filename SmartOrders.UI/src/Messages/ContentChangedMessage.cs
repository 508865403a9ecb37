/*
 * Carries a content-changed flag plus an optional sender and target; a constructor that omits one
 * of them leaves it null.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace SmartOrders.UI.Messages
{
    public class ContentChangedMessage : ObservableObject
    {
        public ContentChangedMessage(bool contentChanged)
        {
            ContentChanged = contentChanged;
        }

        public ContentChangedMessage(object sender, bool contentChanged)
        {
            Sender = sender;
            ContentChanged = contentChanged;
        }

        public ContentChangedMessage(object sender, object target, bool contentChanged)
        {
            Sender = sender;
            Target = target;
            ContentChanged = contentChanged;
        }

        public object Sender { get; }

        public object Target { get; }

        /// <summary>
        /// The private setter fixes the flag once the message is built.
        /// </summary>
        public bool ContentChanged { get; private set; }
    }
}
