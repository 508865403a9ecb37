/*
 * Runs close-on-condition orders: it tracks orders, validates them, sends close or delete commands
 * through the command manager and turns the command replies into user notifications. Start
 * validates an order and marks it running. A subclass decides when to call ExecuteClose, which
 * stops the order and sends one command per ticket, or one or two bulk commands. Each command id
 * is kept in closeCommands and mapped to its order in commandToCOP, so OnCommandResult, reached
 * through the registration made in the constructor, can find the order a reply belongs to.
 * Per-order reply and error counters are seeded by ExecuteClose and dropped when the summary goes
 * out, and all messages reach subscribed observers through Notify.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NLog;
using SmartOrders.Data;
using SmartOrders.Enums;
using SmartOrders.MT4;
using SmartOrders.Orders;
using SmartOrders.CommandResults;

namespace SmartOrders.Domain
{
    public abstract class CloseOnParamHelper : IAdvancedOrdersHelper, IObservable<SmartOrders.Messages.Message>, IClosedOrderSensitive, ICommandSink, ISink
    {
        protected readonly ICommandManager commandManager;
        protected readonly IOrdersProvider ordersProvider;
        protected readonly IInstrumentInfoProvider instrumentInfoProvider;

        /// <summary>
        /// Subscribers that receive every message passed to Notify; Clear leaves this list as it
        /// is.
        /// </summary>
        protected List<IObserver<SmartOrders.Messages.Message>> observers;

        /// <summary>
        /// Orders this helper tracks; subclass Execute, ValidateActiveOrders and OnClosedOrder walk
        /// only this list, so an order removed by Pause drops out of all three.
        /// </summary>
        protected List<CloseOnParamOrder> closeOnParamOrders;
        protected static readonly Logger log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Ids of commands sent by ExecuteClose; OnCommandResult handles a reply only when this set
        /// owns its command id.
        /// </summary>
        private HashSet<int> closeCommands;
        /// <summary>
        /// Maps each sent command id to its order; entries go one per reply for ticket orders, or
        /// all at once through ClearObsoleteCommands when a summary is sent, after which further
        /// replies for that order find no order and are ignored.
        /// </summary>
        private Dictionary<int, CloseOnParamOrder> commandToCOP;

        /// <summary>
        /// Only filled for orders that close chosen tickets: how many close commands went out and
        /// how many of them have been answered.
        /// </summary>
        private Dictionary<long, OrderExecution> orderExecutionCount;
        /// <summary>
        /// Failed replies per order id; the key exists from ExecuteClose until the summary is sent,
        /// and its presence is what lets SendSummaryNotify report once per run.
        /// </summary>
        private Dictionary<long, int> orderExecutionErrors;

        private class OrderExecution
        {
            /// <summary>
            /// ExecutionCount is the number of close commands sent and does not change afterwards;
            /// Executed starts at zero and is raised once per reply in OnCommandResult.
            /// </summary>
            public OrderExecution(int executionCount)
            {
                ExecutionCount = executionCount;
                Executed = 0;
            }

            public int ExecutionCount { get; private set; }
            public int Executed { get; set; }

            public bool IsFinished()
            {
                // With 3 tickets sent and 3 replies, failed ones included, Executed is 3 and the
                // run is finished.
                return Executed >= ExecutionCount;
            }
        }

        public CloseOnParamHelper(ICommandManager commandManager, IOrdersProvider ordersProvider, IInstrumentInfoProvider instrumentInfoProvider)
        {
            closeOnParamOrders = new List<CloseOnParamOrder>();

            observers = new List<IObserver<SmartOrders.Messages.Message>>();

            closeCommands = new HashSet<int>();
            commandToCOP = new Dictionary<int, CloseOnParamOrder>();

            orderExecutionCount = new Dictionary<long, OrderExecution>();
            orderExecutionErrors = new Dictionary<long, int>();

            this.commandManager = commandManager;
            this.ordersProvider = ordersProvider;
            this.instrumentInfoProvider = instrumentInfoProvider;
            // Registering here is what routes command replies to OnCommandResult.
            commandManager.Register(this, true);
        }

        /// <summary>
        /// Drops tracked orders and all command bookkeeping by replacing the collections; observers
        /// and the command manager registration stay, and replies to commands sent earlier find no
        /// order in commandToCOP and are ignored.
        /// </summary>
        public void Clear()
        {
            closeOnParamOrders = new List<CloseOnParamOrder>();

            closeCommands = new HashSet<int>();
            commandToCOP = new Dictionary<int, CloseOnParamOrder>();

            orderExecutionCount = new Dictionary<long, OrderExecution>();
            orderExecutionErrors = new Dictionary<long, int>();
        }

        /// <summary>
        /// Shared checks run by Start before the subclass checks: an order that closes chosen
        /// tickets (none of the three close-all flags set) must list tickets, and each listed
        /// ticket must exist among the provider's current orders. Unlike ValidateMeta4Orders it
        /// removes nothing. On failure it sends one window message and returns false, and any
        /// exception is logged at debug level and also yields false.
        /// </summary>
        bool InitialValidation(CloseOnParamOrder order)
        {
            try
            {
                var windowTitle = "Nieprawidłowe parametry zlecenia";
                var message = string.Empty;
                var isValid = true;

                if (!order.CloseAll && !order.CloseAllMarket && !order.CloseAllPending) // zamknij wybrane
                {
                    if (order.OrdersToClose == null || !order.OrdersToClose.Any())
                    {
                        message = "Brak zleceń do zamknięcia.";
                        isValid = false;
                    }
                }

                // Only an order that closes chosen tickets has its tickets checked.
                if (!order.CloseAll && !order.CloseAllMarket && !order.CloseAllPending)
                {
                    if (order.OrdersToClose.Any())
                    {
                        var orders = ordersProvider.GetOrders();
                        for (var i = order.OrdersToClose.Count - 1; i >= 0; --i)
                        {
                            var orderToClose = order.OrdersToClose[i];
                            if (orders.FirstOrDefault(o => o.Order == orderToClose.Order) == null) isValid = false;
                        }
                        // Set only when a listed ticket is missing, so the empty-list message from
                        // above is kept otherwise.
                        if (!isValid)
                            message = string.Format("Z \"{0}\" należy usunąć nieistniejące zlecenia", order.OrderName);
                    }
                }

                if (!isValid) Notify(new SmartOrders.Messages.WindowMessage(windowTitle, message, isValid, MessageReceiver.OrderManager));

                return isValid;
            }
            catch (System.Exception ex)
            {
                log.Debug(ex.Message);
            }

            return false;
        }

        /// <summary>
        /// Drops listed tickets that are no longer among the provider's orders, walking backwards
        /// so RemoveAt does not shift tickets still to be checked, and stops the order when none
        /// remain. It returns IsRunning, not the check result. Example: tickets 1, 2 and 3 with 2
        /// gone leave 1 and 3, send a warning and return true for a running order; an order already
        /// stopped returns false even when all its tickets exist.
        /// </summary>
        protected bool ValidateMeta4Orders(CloseOnParamOrder ao)
        {
            var isValid = true;
            var orders = ordersProvider.GetOrders();

            for (var i = ao.OrdersToClose.Count - 1; i >= 0; --i)
            {
                var order = ao.OrdersToClose[i];

                if (orders.FirstOrDefault(o => o.Order == order.Order) == null)
                {
                    ao.OrdersToClose.RemoveAt(i);
                    isValid = false;
                }
            }

            if (!isValid)
            {
                var message = string.Empty;

                if (ao.OrdersToClose.Count == 0)
                {
                    message = string.Format("W zleceniu {0} nie ma ani jednego aktywnego orderu. Zlecenie zostało wyłączone", ao.OrderName);
                    ao.IsRunning = false;
                }
                else
                {
                    message = string.Format("Jeden lub więcej orderów w zleceniu {0} nie istnieje.", ao.OrderName);
                }

                Notify(new SmartOrders.Messages.RefreshMessage(ao.ID));
                Notify(new SmartOrders.Messages.WindowMessage("Nieprawidłowe parametry zlecenia", message, true, MessageReceiver.OrderManager, NotifyIcon.Error));
            }

            return ao.IsRunning;
        }

        /// <summary>
        /// Stops the order first, so a time-driven caller does not fire it again, and clears
        /// counters left from an earlier run because Dictionary.Add below throws on an existing
        /// key. The error counter is seeded before any command goes out. CloseAll sends both the
        /// CloseAll and DeleteAll commands, mapped to the same order; a ticket order sends one
        /// close per ticket and records that count for OnCommandResult.
        /// </summary>
        protected void ExecuteClose(CloseOnParamOrder order)
        {
            order.IsRunning = false;
            orderExecutionErrors.Remove(order.ID);
            orderExecutionCount.Remove(order.ID);

            var windowTitle = "Start";
            var message = $"Zlecenie \"{order.OrderName}\" zostało uruchomione.";
            Notify(new SmartOrders.Messages.RefreshMessage(order.ID));
            Notify(new SmartOrders.Messages.WindowMessage(windowTitle, message, true, MessageReceiver.OrderManager, NotifyIcon.Info));
            log.Info("{0}, {1}", windowTitle, message);

            orderExecutionErrors.Add(order.ID, 0);

            if (order.CloseAll)
            {
                var commandId = 0;

                commandId = commandManager.CloseAll();
                closeCommands.Add(commandId);
                commandToCOP.Add(commandId, order);

                commandId = commandManager.DeleteAll();
                closeCommands.Add(commandId);
                commandToCOP.Add(commandId, order);
            }
            else if (order.CloseAllMarket)
            {
                var commandId = commandManager.CloseAll();
                closeCommands.Add(commandId);
                commandToCOP.Add(commandId, order);
            }
            else if (order.CloseAllPending)
            {
                var commandId = commandManager.DeleteAll();
                closeCommands.Add(commandId);
                commandToCOP.Add(commandId, order);
            }
            else
            {
                if (order.OrdersToClose != null)
                {
                    foreach (Meta4Order meta4Order in order.OrdersToClose)
                    {
                        int commandId = commandManager.CloseOrder(meta4Order.Order, meta4Order.Symbol, false);
                        closeCommands.Add(commandId);
                        commandToCOP.Add(commandId, order);

                    }

                    // Recorded only for ticket orders; with three tickets, OnCommandResult sends
                    // the summary after the third reply.
                    orderExecutionCount.Add(order.ID, new OrderExecution(order.OrdersToClose.Count));
                }
            }
        }

        /// <summary>
        /// Tracks the order without validating or starting it; other AdvancedOrder types are
        /// ignored.
        /// </summary>
        public void AddOrder(AdvancedOrder ao)
        {
            if (ao is CloseOnParamOrder order)
            {
                if (!closeOnParamOrders.Contains(order))
                    closeOnParamOrders.Add(order);
            }
        }

        /// <summary>
        /// Runs the shared checks, then the subclass checks, and only then tracks the order and
        /// marks it running; a failed check has already notified the user and leaves the order
        /// untouched.
        /// </summary>
        public void Start(AdvancedOrder ao)
        {
            var order = ao as CloseOnParamOrder;
            if (!InitialValidation(order))
                return;

            if (!TypeSpecificValidation(order))
                return;

            if (!closeOnParamOrders.Contains(order))
                closeOnParamOrders.Add(order);

            order.IsRunning = true;

            var windowTitle = "Sukces";
            var message = $"Zlecenie \"{ao.OrderName}\" zostało pomyślnie złożone.";
            Notify(new SmartOrders.Messages.RefreshMessage(ao.ID));
            Notify(new SmartOrders.Messages.WindowMessage(windowTitle, message, true, MessageReceiver.OrderManager));
            log.Info("{0}, {1}", windowTitle, message);
        }

        /// <summary>
        /// Removing the order from the tracked list means Execute, ValidateActiveOrders and
        /// OnClosedOrder no longer see it, beyond IsRunning being false.
        /// </summary>
        public void Pause(AdvancedOrder ao)
        {
            var order = ao as CloseOnParamOrder;
            if (closeOnParamOrders.Exists(o => o.ID == order.ID))
                closeOnParamOrders.Remove(order);
            order.IsRunning = false;

            var windowTitle = "Sukces";
            var message = $"Zlecenie \"{ao.OrderName}\" zostało pomyślnie zatrzymane.";
            Notify(new SmartOrders.Messages.RefreshMessage(ao.ID));
            Notify(new SmartOrders.Messages.WindowMessage(windowTitle, message, true, MessageReceiver.OrderManager));
            log.Info("{0}, {1}", windowTitle, message);
        }

        /// <summary>
        /// Ticket lists are pruned first, and only orders still running get the subclass's
        /// ValidateOrder.
        /// </summary>
        public void ValidateActiveOrders()
        {
            foreach (var order in closeOnParamOrders)
            {
                if (ValidateMeta4Orders(order))
                    ValidateOrder(order);
            }
        }

        /// <summary>
        /// Subscribing the same observer twice keeps one entry; the returned object gets the shared
        /// list so that disposing it can take the observer out.
        /// </summary>
        public IDisposable Subscribe(IObserver<SmartOrders.Messages.Message> observer)
        {
            if (!observers.Contains(observer))
                observers.Add(observer);

            return new Unsubscriber(observers, observer);
        }

        public void Notify(SmartOrders.Messages.Message message)
        {
            foreach (var observer in observers)
            {
                observer.OnNext(message);
            }
        }

        /// <summary>
        /// Keeps ticket lists in step with orders closed elsewhere: every tracked order that lists
        /// the ticket loses it and gets a refresh and a window message.
        /// </summary>
        public void OnClosedOrder(Meta4Order order)
        {
            foreach (var o in closeOnParamOrders)
            {
                if (o.OrdersToClose.Exists(x => x.Order == order.Order))
                {
                    o.OrdersToClose.RemoveAll(x => x.Order == order.Order);

                    var windowTitle = $"Zmiana zlecenia \"{o.OrderName}\"";
                    var message = $"Ze zlecenia \"{o.OrderName}\" usunięty został order o ID: {order.Order}.";

                    // A CloseOnTime order is stopped on any such removal; other types are stopped
                    // only when no tickets remain.
                    if (o.OrdersToClose.Count == 0 || o.AdvancedOrderType == AdvancedOrderType.CloseOnTime)
                    {
                        o.IsRunning = false;
                        windowTitle = $"Deaktywacja zlecenia \"{o.OrderName}\"";
                    }

                    Notify(new SmartOrders.Messages.RefreshMessage(o.ID));
                    Notify(new SmartOrders.Messages.WindowMessage(windowTitle, message, true, MessageReceiver.OrderManager, NotifyIcon.Error));
                    log.Info("{0}, {1}", windowTitle, message);
                }
            }
        }

        /// <summary>
        /// Handles replies only for commands this helper sent and whose order mapping still exists.
        /// </summary>
        public void OnCommandResult(CommandResults.CommandResult commandResult)
        {
            if (commandResult.IsOwnerOfCommandAndDelete(closeCommands))
            {
                log.Debug(commandResult.ToString());

                CloseOnParamOrder order = null;
                if (commandToCOP.TryGetValue(commandResult.CommandId, out order))
                {
                    // Orders with tickets left are counted per reply; the summary is sent once
                    // every command sent has been answered, failed ones included.
                    if (order.OrdersToClose.Count > 0)
                    {
                        // The mapping is dropped per reply, so each command is counted once.
                        commandToCOP.Remove(commandResult.CommandId);

                        var result = SendNotifyForOrder(commandResult, order);
                        // Every reply advances Executed, but only a successful one removes the
                        // ticket, so failed tickets stay listed in the order.
                        orderExecutionCount[order.ID].Executed++;

                        if (result)
                        {
                            var meta4Order = order.OrdersToClose.Where(o => o.Order == commandResult.Ticket).FirstOrDefault();
                            if (meta4Order != null)
                            {
                                order.OrdersToClose.Remove(meta4Order);
                            }
                        }

                        if (orderExecutionCount[order.ID].IsFinished())
                        {
                            orderExecutionCount.Remove(order.ID);
                            SendSummaryNotify(commandResult, order);
                        }
                    }
                    else
                    {
                        // Close-all modes have no ticket count: item replies are notified one by
                        // one, and the summary waits for an end reply. With CloseAll, the first
                        // end reply sends the summary and clears both mappings, so the other
                        // command's later replies are ignored.
                        if (commandResult.Type == CommandResults.CommandOrderResultType.CloseAllEnd || commandResult.Type == CommandResults.CommandOrderResultType.DeleteAllEnd)
                        {
                            SendSummaryNotify(commandResult, order);
                        }
                        else
                        {
                            SendNotifyForOrder(commandResult, order);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Notifies one item result and returns whether it succeeded. It returns false without
        /// notifying or counting an error when the result has no instrument name, its type is
        /// Delete or Close, or no instrument info is found; in a ticket run such a reply still
        /// advances Executed but leaves the ticket listed.
        /// </summary>
        private bool SendNotifyForOrder(CommandResults.CommandResult result, CloseOnParamOrder order)
        {
            if (!string.IsNullOrEmpty(result.InstrumentName) && (result.Type != CommandResults.CommandOrderResultType.Delete && result.Type != CommandResults.CommandOrderResultType.Close))
            {
                var instrumentInfo = instrumentInfoProvider.TryGetInstrumentInfo(result.InstrumentName);
                if (instrumentInfo != null)
                {
                    result.GetNotificationText(instrumentInfo, out string title, out string message, out bool isSuccess);
                    if (!isSuccess)
                        orderExecutionErrors[order.ID]++;

                    Notify(new SmartOrders.Messages.RefreshMessage(order.ID));
                    Notify(new SmartOrders.Messages.WindowMessage(title, message, true, MessageReceiver.OrderManager, isSuccess ? NotifyIcon.Success : NotifyIcon.Warning));

                    log.Info("{0}, {1}", title, message);

                    return isSuccess;
                }
            }

            return false;
        }

        /// <summary>
        /// Drops every command mapping of the order, then reports once, since removing the error
        /// counter makes any later call for the same run do nothing. Example: two failed replies
        /// give errorCount 2 and a warning naming 2 errors, while zero gives a success message.
        /// </summary>
        private void SendSummaryNotify(CommandResults.CommandResult result, CloseOnParamOrder order)
        {
            ClearObsoleteCommands(order.ID);

            if (!commandToCOP.Values.Where(o => o.ID == order.ID).Any())
            {
                int errorCount;
                if (orderExecutionErrors.TryGetValue(order.ID, out errorCount))
                {
                    orderExecutionErrors.Remove(order.ID);

                    NotifyIcon icon;
                    var windowTitle = "Podsumowanie";
                    string message;

                    if (errorCount == 0)
                    {
                        icon = NotifyIcon.Success;
                        message = $"Zlecenie \"{order.OrderName}\" zakończone sukcesem.";
                    }
                    else
                    {
                        icon = NotifyIcon.Warning;
                        message = $"Zlecenie \"{order.OrderName}\" zakończone niepowodzeniem (Błędy: {errorCount}).";
                    }

                    Notify(new SmartOrders.Messages.RefreshMessage(order.ID));
                    Notify(new SmartOrders.Messages.WindowMessage(windowTitle, message, true, MessageReceiver.OrderManager, icon));

                    log.Info("{0}, {1}", windowTitle, message);
                }
            }
        }

        /// <summary>
        /// Keys are collected first because removing from a Dictionary while enumerating it throws.
        /// </summary>
        private void ClearObsoleteCommands(long orderId)
        {
            List<int> commandsToRemove = new List<int>();
            foreach (var ctoc in commandToCOP)
                if (ctoc.Value.ID == orderId)
                {
                    commandsToRemove.Add(ctoc.Key);
                }

            foreach (int commandId in commandsToRemove)
                commandToCOP.Remove(commandId);
        }

        /// <summary>
        /// Subclass hook called by ValidateActiveOrders for orders still running after their
        /// tickets were pruned.
        /// </summary>
        public abstract void ValidateOrder(CloseOnParamOrder order);
        public abstract AdvancedOrder MakeOrder(AdvancedOrderParameters parameters);

        /// <summary>
        /// Subclass hook run by Start after InitialValidation; returning false keeps the order from
        /// starting.
        /// </summary>
        protected abstract bool TypeSpecificValidation(CloseOnParamOrder order);
    }
}
