/*
 * Closes tracked orders at a set time: Execute is given a time and, for each running order whose
 * CloseTime is before it, calls the base class's ExecuteClose, which also stops the order, so it
 * fires once per Start. Start rejects a CloseOnTime order whose time is missing or already past,
 * and ValidateActiveOrders stops running orders whose time has passed. MakeOrder builds a fresh
 * order of the chosen type.
 */
using System;
using NLog;
using SmartOrders.Data;
using SmartOrders.Enums;
using SmartOrders.MT4;
using SmartOrders.Orders;

namespace SmartOrders.Domain
{
    public class CloseOnTimeHelper : CloseOnParamHelper, ITimeExecutor
    {
        public CloseOnTimeHelper(ICommandManager commandManager, IOrdersProvider ordersProvider, IInstrumentInfoProvider instrumentInfoProvider) 
            : base(commandManager, ordersProvider, instrumentInfoProvider)
        {
        }

        public override void ValidateOrder(CloseOnParamOrder order)
        {
            if (order.CloseTime < DateTime.Now)
            {
                order.IsRunning = false;

                var windowTitle = "Nieprawidłowe parametry zlecenia";
                var message = $"Czas realizacji w zleceniu \"{order.OrderName}\" musi być większy od czasu bieżącego.";

                Notify(new SmartOrders.Messages.RefreshMessage(order.ID));
                Notify(new SmartOrders.Messages.WindowMessage(windowTitle, message, true, MessageReceiver.OrderManager, NotifyIcon.Error));
                log.Info("{0}, {1}", windowTitle, message);
            }
        }

        protected override bool TypeSpecificValidation(CloseOnParamOrder order)
        {
            var windowTitle = "Nieprawidłowe parametry zlecenia";
            var message = string.Empty;
            var isValid = true;

            if(order.AdvancedOrderType == AdvancedOrderType.CloseOnTime)
            {
                // Only CloseOnTime orders have their time checked; other types pass.
                if (order.CloseTime == null || order.CloseTime < DateTime.Now)
                {
                    message = "Niepoprawna data.";
                    isValid = false;
                }
            }

            if (!isValid) Notify(new SmartOrders.Messages.WindowMessage(windowTitle, message, isValid, MessageReceiver.OrderManager));

            return isValid;
        }

        public override AdvancedOrder MakeOrder(AdvancedOrderParameters parameters)
        {
            var order = new CloseOnParamOrder(parameters.OrderType, DateTime.Now, null, null, false, false, false, null);
            // The ID is the current tick count, so it follows creation time.
            order.ID = DateTime.Now.Ticks;
            order.OrderName = parameters.OrderType.GetLongDescription();

            return order;
        }

        public void Execute(DateTime executionTime)
        {
            foreach (var order in closeOnParamOrders)
            {
                // The test is strict: with CloseTime 12:00:00, a call with 12:00:00 does nothing
                // and one with 12:00:01 closes the order.
                if (order.IsRunning && order.CloseTime < executionTime)
                {
                    ExecuteClose(order);
                }
            }
        }
    }
}
