/*
 * Keeps a view model, a command manager, both configurations, an orders provider and an existing
 * OrderSender, each assigned once in the constructor.
 */
using System.Windows;
using CommunityToolkit.Mvvm.Messaging;
using NLog;
using SmartOrders.MT4;
using SmartOrders.UI.Messages;
using SmartOrders.UI.ViewModels;

namespace SmartOrders.UI.Model
{
    /// <summary>
    /// Holds the same dependencies as OrderSender plus the sender itself; it defines no behaviour.
    /// </summary>
    public class PrevHedgeOrderSenderHelper
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();
        private readonly ICommandManager commandManager;
        private readonly ISOConfig soConfig;
        private readonly IWindowConfig windowConfig;
        private readonly IOrdersProvider ordersProvider;
        private readonly MainViewModelBase viewModel;

        /// <summary>
        /// The sender is passed in rather than created here, so this helper shares the caller's
        /// OrderSender and its executors.
        /// </summary>
        private OrderSender orderSender;

        /// <summary>
        /// No argument is checked for null; each is stored exactly as passed.
        /// </summary>
        public PrevHedgeOrderSenderHelper(MainViewModelBase viewModel, ICommandManager commandManager, ISOConfig soConfig, IWindowConfig windowConfig, IOrdersProvider ordersProvider, 
            OrderSender orderSender)
        {
            this.commandManager = commandManager;
            this.soConfig = soConfig;
            this.windowConfig = windowConfig;
            this.viewModel = viewModel;
            this.ordersProvider = ordersProvider;
            this.orderSender = orderSender;
        }
    }
}
