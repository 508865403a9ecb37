/*
 * Wraps a content value of any type with an optional sender; unlike most messages here, it does
 * not derive from ObservableObject.
 */
namespace SmartOrders.UI.Messages
{
    public class GenericMessage<TContent>
    {
        public GenericMessage(TContent content)
        {
            Content = content;
        }

        public GenericMessage(object sender, TContent content)
        {
            Sender = sender;
            Content = content;
        }

        public object Sender { get; private set; }

        public TContent Content { get; private set; }
    }
}
