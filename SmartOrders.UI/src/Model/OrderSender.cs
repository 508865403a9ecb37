/*
 * Turns order requests from a main view model into terminal commands. SendOrder zeroes a disabled
 * stop loss or take profit, scales pip values by a per-instrument power of ten, and forces a zero
 * entry price for market buys and sells. It then routes the order to a hedge-netting executor or a
 * simple executor, depending on window settings. CloseAll maps a close type to one of four bulk
 * command-manager calls. Both paths can first raise a Yes/No dialog through the weak-reference
 * messenger, addressed by the view model's InternalId, and act only from that dialog's callback.
 * The callback writes into locals that are read back right after the messenger's Send returns.
 */
using System;
using System.Windows;
using CommunityToolkit.Mvvm.Messaging;
using NLog;
using SmartOrders.Config;
using SmartOrders.MT4;
using SmartOrders.UI.Messages;
using SmartOrders.UI.ViewModels;

namespace SmartOrders.UI.Model
{
    /// <summary>
    /// Entry point for sending and closing orders, with optional confirmation dialogs and hedge
    /// prevention.
    /// </summary>
    public class OrderSender
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// All dependencies are injected and kept for the sender's lifetime; viewModel supplies the
        /// InternalId that addresses the confirmation messages.
        /// </summary>
        private readonly ICommandManager commandManager;
        private readonly ISOConfig soConfig;
        private readonly IWindowConfig windowConfig;
        private readonly IOrdersProvider ordersProvider;
        private readonly MainViewModelBase viewModel;

        /// <summary>
        /// Both executors are built once in the constructor and reused for every order; the hedge
        /// executor also reads open positions through ordersProvider.
        /// </summary>
        private SimpleOrderExecutor simpleExecutor;
        private PreventHedgeOrderExecutor prevHedgeExecutor;

        public OrderSender(MainViewModelBase viewModel, ICommandManager commandManager, ISOConfig soConfig, IWindowConfig windowConfig, IOrdersProvider ordersProvider)
        {
            this.commandManager = commandManager;
            this.soConfig = soConfig;
            this.windowConfig = windowConfig;
            this.viewModel = viewModel;
            this.ordersProvider = ordersProvider;

            simpleExecutor = new SimpleOrderExecutor(commandManager);
            prevHedgeExecutor = new PreventHedgeOrderExecutor(commandManager, ordersProvider);
        }

        /// <summary>
        /// Convenience overload for callers that do not need the execution plan; it forwards every
        /// argument and drops the plan.
        /// </summary>
        public int[] SendOrder(string instrumentName, InstrumentInfo instrumentInfo, OrderCommand orderCommand, decimal size,
            decimal pendingEntryPrice, bool useSL, bool useTP, int stopLoss, int takeProfit, SlTpUnit slTpUnit)
        {
            OrderExecutionPlan dummy;
            return SendOrder(instrumentName, instrumentInfo, orderCommand, size, pendingEntryPrice, useSL, useTP, stopLoss, takeProfit, slTpUnit, out dummy);
        }

        /// <summary>
        /// A disabled SL or TP becomes 0 whatever value was passed in.
        /// </summary>
        public int[] SendOrder(string instrumentName, InstrumentInfo instrumentInfo, OrderCommand orderCommand, decimal size,
            decimal pendingEntryPrice, bool useSL, bool useTP, int stopLoss, int takeProfit, SlTpUnit slTpUnit, out OrderExecutionPlan execPlan)
        {
            int orderStopLoss = useSL ? stopLoss : 0;
            int orderTakeProfit = useTP ? takeProfit : 0;

            // The multiplier is looked up once for both values. It only matters when the unit is
            // Pips; otherwise stop loss and take profit pass through as given, or as 0 when
            // disabled.
            var pipMultiplier = SetPipMultiplier(instrumentInfo);
            // Point values are scaled to terminal units. Example: 5 digits with pip position -4
            // gives 10^1 = 10, so 3 becomes 30.
            if (useSL && slTpUnit == SlTpUnit.Pips && stopLoss > 0)
            {
                // With no instrument setting, or a negative exponent, the value is passed
                // unscaled.
                orderStopLoss = pipMultiplier.HasValue
                    ? pipMultiplier.Value * stopLoss
                    : stopLoss;
            }

            // Same rule as the stop loss: a zero or negative take profit is never scaled, so it
            // reaches the executor unchanged.
            if (useTP && slTpUnit == SlTpUnit.Pips && takeProfit > 0)
            {
                orderTakeProfit = pipMultiplier.HasValue
                    ? pipMultiplier.Value * takeProfit
                    : takeProfit;
            }


            // if OrderCmd.BUY or OrderCmd.SELL then ignore entry price
            // MT4 always make market order in this case
            var openPrice = orderCommand switch
            {
                OrderCommand.Buy => 0m,
                OrderCommand.Sell => 0m,
                _ => pendingEntryPrice
            };

            // Hedge prevention applies only to market orders; pending orders always go through the
            // simple executor.
            var orderExecutor = null as OrderExecutor;
            // The hedge executor throws for anything but Buy and Sell, so this market check must
            // stay in front of it.
            if (windowConfig.OrderSettings.PreventHedging && orderCommand.IsMarket())
            {
                // The priority is written into the shared executor on every send, so a changed
                // window setting applies from the next order onward.
                prevHedgeExecutor.HedgeClosePriority = windowConfig.OrderSettings.HedgeClosePriority;
                orderExecutor = prevHedgeExecutor;
            }
            else
            {
                orderExecutor = simpleExecutor;
            }

            // Without confirmation, the executor's ids and plan go straight back to the caller.
            if (!windowConfig.OrderSettings.ConfirmOrders)
            {
                return orderExecutor.SendOrder(instrumentName, instrumentInfo, orderCommand, size,
                    openPrice, orderStopLoss, orderTakeProfit, slTpUnit, out execPlan);
            }
            else
            {
                // Empty ids and both sides disabled are what the caller gets if the dialog result
                // is not Yes.
                int[] resultOrderId = new int[0];
                OrderExecutionPlan execPlan2 = new OrderExecutionPlan(true, true);

                // The command text comes from OrderCommandToString, so an unexpected command shows
                // as INVALID but is still sent if confirmed.
                string msg = $"Potwierdzasz otwarcie {OrderCommandToString(orderCommand)} {size} {instrumentName}?";

                // The out parameter must be set before the lambda captures execPlan2, because a
                // lambda cannot write an out parameter.
                execPlan = new OrderExecutionPlan(false, false);

                if (string.IsNullOrEmpty(msg))
                    return new int[1] { 0 };

                MDialogMessage vm = new MDialogMessage(
                    msg,
                    m =>
                    {
                        log.Debug("Inside Confirm message");
                        // Only a Yes result sends the order; any other result leaves resultOrderId
                        // as the empty array.
                        if (m == MessageBoxResult.Yes)
                        {
                            resultOrderId = orderExecutor.SendOrder(instrumentName, instrumentInfo, orderCommand, size,
                                    openPrice, orderStopLoss, orderTakeProfit, slTpUnit, out execPlan2);
                        }
                    })
                {

                    // No is the default result, so accepting the default opens nothing.
                    Button = BelvaNex.Forex.Windows.Controls.BreDialogBoxButton.YesNo,
                    Caption = "Potwierdzenie otwarcia zlecenia",
                    Icon = BelvaNex.Forex.Windows.Controls.BreDialogBoxIcon.Question,
                    DefaultResult = MessageBoxResult.No
                };

                log.Debug("Sending order confirm message");
                // The result and plan read below are only filled if the dialog handler runs
                // synchronously within Send.
                WeakReferenceMessenger.Default.Send(vm, viewModel.InternalId);
                log.Debug("After sending confirm message");

                // Copied after Send so that a plan written by the Yes handler reaches the caller;
                // otherwise the (true, true) value execPlan2 started with is returned.
                execPlan = execPlan2;

                return resultOrderId;
            }

        }

        /// <summary>
        /// Returns 0 when confirmation is declined or the close type is unknown.
        /// </summary>
        public int CloseAll(CloseType closeType, string instrumentName)
        {
            // With ConfirmCloseAll off, the bulk command runs at once and its return value goes
            // back to the caller.
            if(!windowConfig.OrderSettings.ConfirmCloseAll)
            {
                return ProcessCloseCommand(closeType, instrumentName);
            }
            else
            {
                // Stays 0 unless the Yes handler runs during Send and stores the command manager's
                // result.
                int orderId = 0;

                // An unknown close type gives a null message and caption.
                string message = GetDialogMessage(closeType, instrumentName);


                // The message and caption come from separate switches that list the same close
                // types as ProcessCloseCommand. For an unknown type, the dialog has null text and
                // a Yes still sends nothing.
                MDialogMessage vm = new MDialogMessage(
                    message,
                    m =>
                    {
                        if (m == MessageBoxResult.Yes)
                        {
                            orderId = ProcessCloseCommand(closeType, instrumentName);
                        }
                    })
                {

                    Button = BelvaNex.Forex.Windows.Controls.BreDialogBoxButton.YesNo,
                    Caption = GetDialogCaption(closeType, instrumentName),
                    Icon = BelvaNex.Forex.Windows.Controls.BreDialogBoxIcon.Question,
                    DefaultResult = MessageBoxResult.No
                };

                WeakReferenceMessenger.Default.Send(vm, viewModel.InternalId);

                return orderId;
            }
        }

        /// <summary>
        /// Logs the request to the terminal before issuing it; an unknown type sends nothing and
        /// returns 0.
        /// </summary>
        private int ProcessCloseCommand(CloseType closeType, string instrumentName)
        {
            // Each known close type maps to exactly one command-manager call, preceded by a log
            // line sent through the same command manager.
            switch (closeType)
            {
                case CloseType.CloseAll:
                    commandManager.LogMessage("Wysłano polecenie zamknięcia wszystkich otwartych zleceń");
                    return commandManager.CloseAll();

                case CloseType.CloseAllForInstrument:
                    commandManager.LogMessage(
                        "Wysłano polecenie zamknięcia wszystkich otwartych zleceń dla instrumentu " +
                        instrumentName);
                    return commandManager.CloseAllForInstrument(instrumentName);

                case CloseType.DeleteAllPending:
                    commandManager.LogMessage("Wysłano polecenie usunięcia wszystkich zleceń oczekujących");
                    return commandManager.DeleteAll();

                case CloseType.DeleteAllPendingForInstrument:
                    commandManager.LogMessage(
                        "Wysłano polecenie usunięcia wszystkich zleceń oczekujących dla instrumentu " +
                        instrumentName);
                    return commandManager.DeleteAllForInstrument(instrumentName);

                default:
                    return 0;
            }
        }

        /// <summary>
        /// The two market-close types mention the market price and the two pending-delete types do
        /// not, matching the two groups of commands in ProcessCloseCommand.
        /// </summary>
        private string GetDialogMessage(CloseType closeType, string instrumentName)
        {
            switch(closeType)
            {
                case CloseType.CloseAll:
                    return "Potwierdzasz zamknięcie po cenie rynkowej wszystkich pozycji dla wszystkich instrumentów?";
                case CloseType.CloseAllForInstrument:
                    return $"Potwierdzasz zamknięcie po cenie rynkowej wszystkich pozycji dla {instrumentName}?";

                case CloseType.DeleteAllPending:
                    return $"Potwierdzasz usunięcie wszystkich zleceń oczekujących dla wszystkich instrumentów?";

                case CloseType.DeleteAllPendingForInstrument:
                    return $"Potwierdzasz usunięcie wszystkich zleceń oczekujących dla {instrumentName}?";

                default:
                    return null;
            }
        }

        /// <summary>
        /// Static because it reads no instance state; it gives shorter titles for the same four
        /// cases, and null otherwise.
        /// </summary>
        private static string GetDialogCaption(CloseType closeType, string instrumentName)
        {
            switch(closeType)
            {
                case CloseType.CloseAll:
                    return "Zamknij wszystkie pozycje";
                case CloseType.CloseAllForInstrument:
                    return $"Zamknij wszystkie pozycje {instrumentName}";
                case CloseType.DeleteAllPending:
                    return $"Usuń wszystkie pozycje";
                case CloseType.DeleteAllPendingForInstrument:
                    return $"Usuń wszystkie pozycje {instrumentName}";
                default:
                    return null;
            }
        }

        /// <summary>
        /// Returns 10^(Digits + PipPosition), or null when the instrument has no setting or the
        /// exponent is negative.
        /// </summary>
        private int? SetPipMultiplier(InstrumentInfo instrumentInfo)
        {
            InstrumentSettings insSetting;
            // The lookup key is the name carried by InstrumentInfo, not the instrumentName
            // argument SendOrder receives. Example: Digits 3 with PipPosition -2 gives 10^1 = 10,
            // while Digits 2 with PipPosition -3 gives exponent -1, so the result is null and the
            // pip value stays unscaled.
            if (soConfig.InstrumentsSettings.TryGetValue(instrumentInfo.InstrumentName, out insSetting))
            {
                if (instrumentInfo.Digits + insSetting.PipPosition >= 0)
                {
                    // Math.Pow goes through double; large exponents overflow Convert.ToInt32 and
                    // throw.
                    return Convert.ToInt32(Math.Pow(10, instrumentInfo.Digits + insSetting.PipPosition));
                }
            }

            return null;
        }


        /// <summary>
        /// Used only to build the confirmation text; market commands are labelled MARKET to tell
        /// them apart from the pending ones.
        /// </summary>
        private static string OrderCommandToString(OrderCommand orderCommand)
        {
            switch (orderCommand)
            {
                case OrderCommand.Buy: return "BUY MARKET";
                case OrderCommand.BuyLimit: return "BUY LIMIT";
                case OrderCommand.BuyStop: return "BUY STOP";
                case OrderCommand.Sell: return "SELL MARKET";
                case OrderCommand.SellLimit: return "SELL LIMIT";
                case OrderCommand.SellStop: return "SELL STOP";
                default: return "INVALID";
            }
        }
    }
}
