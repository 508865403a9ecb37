/*
 * Carries one news item with an optional sender and target; each constructor takes the item as its
 * first argument, and the item is fixed afterwards.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace SmartOrders.UI.Messages
{
    public class NewsChangedMessage : ObservableObject
    {
        public INewsInfo News { get; private set; }

        public NewsChangedMessage(INewsInfo news)
        {
            News = news;
        }

        public NewsChangedMessage(INewsInfo news, object sender)
        {
            Sender = sender;
            News = news;
        }

        public NewsChangedMessage(INewsInfo news, object sender, object target)
        {
            Sender = sender;
            Target = target;
            News = news;
        }

        /// <summary>
        /// Sender and Target stay null unless one of the longer constructors is used.
        /// </summary>
        public object Sender { get; }

        public object Target { get; }
    }
}
