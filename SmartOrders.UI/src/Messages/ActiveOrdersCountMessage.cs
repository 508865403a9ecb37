using CommunityToolkit.Mvvm.ComponentModel;

namespace SmartOrders.UI.Messages
{
    /// <summary>
    /// Broadcasts the terminal's active order count and whether auto trading is enabled.
    /// </summary>
    public class ActiveOrdersCountMessage : ObservableObject
    {
        public ActiveOrdersCountMessage(int activeOrdersCount, bool expertsEnabled) 
        {
            ActiveOrdersCount = activeOrdersCount;
            ExpertsEnabled = expertsEnabled;
        }
        /// <summary>
        /// Sender and Target stay null unless passed to a constructor.
        /// </summary>
        public ActiveOrdersCountMessage(int activeOrdersCount, bool expertsEnabled, object sender) 
        {
            Sender = sender;
            ActiveOrdersCount = activeOrdersCount;
            ExpertsEnabled = expertsEnabled;
        }
        /// <summary>
        /// Target lets a recipient ignore messages meant for another window.
        /// </summary>
        public ActiveOrdersCountMessage(int activeOrdersCount, bool expertsEnabled, object sender, object target)
        {
            Sender = sender;
            Target = target;
            ActiveOrdersCount = activeOrdersCount;
            ExpertsEnabled = expertsEnabled;
        }

        /// <summary>
        ///    Gets the sender of the message.
        /// </summary>
        public object Sender { get; }

        /// <summary>Gets the intended target of the message.</summary>
        public object Target { get; }

        /// <summary>Gets the number of active orders in the terminal.</summary>
        public int ActiveOrdersCount { get; private set; }

        /// <summary>Gets information whether auto trading in the terminal is enabled.</summary>
        public bool ExpertsEnabled { get; private set; }
    }
}
