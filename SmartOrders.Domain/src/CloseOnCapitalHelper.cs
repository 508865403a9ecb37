/*
 * Decides when an advanced order fires, by comparing the account equity or the order's own P/L
 * with the order's CloseAmount, using GreaterEqual or LesserEqual, where equality counts as met.
 * The same comparison runs at three points. TypeSpecificValidation rejects a new order that would
 * fire at once. ValidateOrder stops an already-running order that would fire, and warns the user.
 * ExecuteOnCapital closes running orders on each call. MakeOrder builds a new order that holds the
 * amount measured when it is created.
 */
using System;
using SmartOrders.Config;
using SmartOrders.Data;
using SmartOrders.Messages;
using SmartOrders.Domain.Utils;
using SmartOrders.Enums;
using SmartOrders.MT4;
using SmartOrders.Orders;

namespace SmartOrders.Domain {
    /// <summary>
    /// Closes orders once equity (CloseOnEquity) or the orders' P/L (CloseOnResult) reaches the order's amount in
    /// the chosen direction.
    /// </summary>
    public class CloseOnCapitalHelper : CloseOnParamHelper, ICapitalExecutor {

        /// <summary>
        /// The only source of measured amounts: equity for the whole account, and P/L either per
        /// order or for all positions.
        /// </summary>
        private readonly CapitalHelper capitalHelper;

        public CloseOnCapitalHelper(ICommandManager commandManager, IOrdersProvider ordersProvider, IInstrumentInfoProvider instrumentInfoProvider, CapitalHelper capitalHelper)
            : base(commandManager, ordersProvider, instrumentInfoProvider) {
            this.capitalHelper = capitalHelper;
        }

        /// <summary>
        /// If the condition already holds, the order is stopped and the user is warned instead of
        /// closing positions.
        /// </summary>
        public override void ValidateOrder(CloseOnParamOrder closeOnParamOrder) {
            bool hasToBeClosed = false;
            // Stays 0 for any type other than the two handled below, and 0 is then compared with
            // CloseAmount; for example, a GreaterEqual order with CloseAmount -50 is treated as
            // met, because 0 >= -50.
            decimal currentAmount = default(decimal);
            string typeAmount = string.Empty;
            string sign = string.Empty;

            switch(closeOnParamOrder.AdvancedOrderType) {
                case AdvancedOrderType.CloseOnEquity:
                    currentAmount = capitalHelper.GetEquity();
                    typeAmount = "equity";
                    break;
                case AdvancedOrderType.CloseOnResult:
                    currentAmount = capitalHelper.GetOrdersPnL(closeOnParamOrder);
                    typeAmount = "zysku";
                    break;
            }

            // Example: equity 1000 with CloseAmount 1000 and GreaterEqual gives 1000 >= 1000, so
            // the order is stopped. Any other condition leaves hasToBeClosed false, and nothing
            // happens.
            switch(closeOnParamOrder.AmountCondition) {
                case OrderCondition.GreaterEqual:
                    if(currentAmount >= closeOnParamOrder.CloseAmount) {
                        hasToBeClosed = true;
                        sign = "większa";
                    }
                    break;
                case OrderCondition.LesserEqual:
                    if(currentAmount <= closeOnParamOrder.CloseAmount) {
                        hasToBeClosed = true;
                        sign = "mniejsza";
                    }
                    break;
            }

            if(hasToBeClosed)
            {
                // Only marks the order as not running; no position is closed here, and
                // ExecuteOnCapital skips the order from now on.
                closeOnParamOrder.IsRunning = false;
                
                string caption = "Nieprawidłowe parametry zlecenia";
                // The text is filled with the kind of amount measured, the direction word chosen
                // above, and the order's name.
                string message = string.Format("Wartość bieżca {0} jest {1} niż parametr w zleceniu \"{2}\".", typeAmount,
                                sign, closeOnParamOrder.OrderName);
                Notify(new RefreshMessage(closeOnParamOrder.ID));
                // Sent to the Window receiver with successful set to true, while
                // TypeSpecificValidation sends to OrderManager with successful false.
                Notify(new WindowMessage(caption, message, successful: true, messageReceiver: MessageReceiver.Window, notifyIcon: NotifyIcon.Warning));
                log.Info("{0}, {1}", caption, message);
            }
        }

        /// <summary>
        /// Rejects an order whose trigger is already met, because it would fire at once. Equality
        /// also counts as met.
        /// </summary>
        protected override bool TypeSpecificValidation(CloseOnParamOrder order) {
            string caption = "Nieprawidłowe parametry zlecenia";
            string msg = string.Empty;
            // Stays true when AmountCondition is neither case, so such an order always passes.
            bool result = true;

            decimal currentAmount = default(decimal);

            switch(order.AdvancedOrderType) {
                case AdvancedOrderType.CloseOnEquity:
                    currentAmount = capitalHelper.GetEquity();
                    break;
                case AdvancedOrderType.CloseOnResult:
                    currentAmount = capitalHelper.GetOrdersPnL(order);
                    break;
            }

            switch(order.AmountCondition) {
                case OrderCondition.GreaterEqual:
                    if(currentAmount >= order.CloseAmount) {
                        msg = "Kwota aktywacji powina być większa od wartości bieżącej";
                        result = false;
                    }
                    break;
                case OrderCondition.LesserEqual:
                    // Example: P/L -20 with CloseAmount -50 gives -20 <= -50, which is false, so
                    // the order passes; with CloseAmount -10, -20 <= -10 is true, so it is
                    // rejected.
                    if(currentAmount <= order.CloseAmount) {
                        msg = "Kwota aktywacji powina być mniejsza od wartości bieżącej";
                        result = false;
                    }
                    break;
            }

            // The warning is raised only on rejection, and the caller gets the same boolean.
            if(!result)
                Notify(new WindowMessage(caption, msg, result, MessageReceiver.OrderManager, NotifyIcon.Warning));
            return result;
        }

        /// <summary>
        /// The starting amount for PnL is the total P/L of all positions, while the checks use only
        /// the order's own P/L. The ID comes from the current time in ticks, so two orders made in
        /// the same tick would get the same ID.
        /// </summary>
        public override AdvancedOrder MakeOrder(AdvancedOrderParameters parameters) {
            decimal currentAmount = default(decimal);

            // Switches on parameters.OrderType, because no order exists yet; any other type keeps
            // the amount at 0.
            switch(parameters.OrderType) {
                case AdvancedOrderType.CloseOnEquity:
                    currentAmount = capitalHelper.GetEquity();
                    break;
                case AdvancedOrderType.CloseOnResult:
                    currentAmount = capitalHelper.GetTotalPnL();
                    //!amount of all positions
                    break;
            }

            // The measured amount is passed as the third constructor argument; the remaining
            // arguments are left null or false.
            CloseOnParamOrder order = new CloseOnParamOrder(parameters.OrderType, null, currentAmount, null, false, false, false, null);
            order.ID = DateTime.Now.Ticks;
            // The display name comes from the type's long description, so every order of one type
            // shares the same name.
            order.OrderName = parameters.OrderType.GetLongDescription();
            return order;
        }
        /// <summary>
        /// Checked on every call; only running orders are evaluated, and an order whose condition
        /// holds is closed.
        /// </summary>
        public void ExecuteOnCapital() {
            foreach(CloseOnParamOrder curOrder in closeOnParamOrders) {
                if(curOrder.IsRunning) {
                    // Reset for each order, so one order's result never carries over to the next.
                    decimal currentAmount = default(decimal);
                    bool hasToBeClosed = false;

                    // Equity is read again for every running equity order, so orders in the same
                    // pass can see different values.
                    switch(curOrder.AdvancedOrderType) {
                        case AdvancedOrderType.CloseOnEquity:
                            currentAmount = capitalHelper.GetEquity();
                            break;
                        case AdvancedOrderType.CloseOnResult:
                            currentAmount = capitalHelper.GetOrdersPnL(curOrder);
                            break;
                    }

                    switch(curOrder.AmountCondition) {
                        case OrderCondition.GreaterEqual:
                            if(currentAmount >= curOrder.CloseAmount) {
                                hasToBeClosed = true;
                            }
                            break;
                        case OrderCondition.LesserEqual:
                            if(currentAmount <= curOrder.CloseAmount) {
                                hasToBeClosed = true;
                            }
                            break;
                    }

                    // ExecuteClose receives the order itself; this loop does not change IsRunning.
                    if(hasToBeClosed) {
                        ExecuteClose(curOrder);
                    }
                }
            }
        }
    }
}
