/*
 * Hands a news service to a receiver, optionally with a sender and target; every constructor takes
 * the service first, unlike the messages that take the sender first.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace SmartOrders.UI.Messages
{
    public class NewsArchiveMessage : ObservableObject
    {
        /// <summary>
        /// NewsService has a public setter, so a receiver can replace it.
        /// </summary>
        public INewsService NewsService { get; set; }

        public NewsArchiveMessage(INewsService newsService)
        {
            NewsService = newsService;
        }

        public NewsArchiveMessage(INewsService newsService, object sender)
        {
            Sender = sender;
            NewsService = newsService;
        }

        public NewsArchiveMessage(INewsService newsService, object sender, object target)
        {
            Sender = sender;
            Target = target;
            NewsService = newsService;
        }

        public object Sender { get; }

        public object Target { get; }
    }
}
