/*
 * Carries one news item, fixed at construction, with an optional sender and target that stay null
 * unless passed in.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace SmartOrders.UI.Messages
{
    public class NewsSavedMessage : ObservableObject
    {
        public INewsInfo News { get; private set; }

        public NewsSavedMessage(INewsInfo news)
        {
            News = news;
        }

        public NewsSavedMessage(INewsInfo news, object sender)
        {
            Sender = sender;
            News = news;
        }

        /// <summary>
        /// Only this overload sets Target.
        /// </summary>
        public NewsSavedMessage(INewsInfo news, object sender, object target)
        {
            Sender = sender;
            Target = target;
            News = news;
        }

        public object Sender { get; }

        public object Target { get; }
    }
}
