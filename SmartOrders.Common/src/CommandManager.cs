/*
 * Declares the contract through which callers issue trading commands and another party collects
 * them. Each issuing call, such as OrderSend, CloseAll, CloseOrder, ModifyOrder or LogMessage, has
 * a matching TryGet method that returns that command's data object, so one side queues commands
 * and the other drains them. The order-related issuing calls return an int. ReportOrderResult
 * carries an outcome back in the same shape as a CommandResult, and ICommandSink is the callback
 * for consumers registered through IManager.
 */
using SmartOrders.CommandResults;
using System;

namespace SmartOrders
{
    public interface ICommandSink : ISink
    {
        /// <summary>
        /// Receives each reported CommandResult; a sink can pass the ids it tracks to
        /// IsOwnerOfCommandAndDelete to pick out its own results.
        /// </summary>
        void OnCommandResult(CommandResult commandResult);
    }

    /// <summary>
    /// Interface represents type of class which is used to managed
    /// orders and other informations such close orders.
    /// </summary>
    public interface ICommandManager : IManager<ICommandSink>
    {
        void LogMessage(string message);
        string TryGetLogMessageCommand();

        /// <summary>
        /// The two OrderSend overloads differ only in whether stopLoss and takeProfit are int or
        /// decimal; slTpUnit says which unit those values are in.
        /// </summary>
        int OrderSend(string instrumentName, MT4.OrderCommand cmd, decimal volume, decimal price, int slippage, int stopLoss, int takeProfit, SlTpUnit slTpUnit, string comment, int magicNumber, DateTime expiration, bool isOrphan = false);
        int OrderSend(string instrumentName, MT4.OrderCommand cmd, decimal volume, decimal price, int slippage, decimal stopLoss, decimal takeProfit, SlTpUnit slTpUnit, string comment, int magicNumber, DateTime expiration, bool isOrphan = false);
        MT4.OrderSendData TryGetOrderSendCommand(string hostInstrument, bool isOrphan = false);

        int CloseAllForInstrument(string instrumentName);
        MT4.CloseAllData TryGetCloseAllForInstrumentCommand();

        int DeleteAllForInstrument(string instrumentName);
        MT4.DeleteAllData TryGetDeleteAllForInstrumentCommand();

        int CloseAll();
        MT4.BridgeCommandData TryGetCloseAllCommand();

        int DeleteAll();
        MT4.BridgeCommandData TryGetDeleteAllCommand();

        int CloseOrder(int orderId, string instrument, bool isOrphan = false);
        int CloseOrder(int orderId, decimal volume, string instrument, bool isOrphan = false);
        MT4.CloseOrderData TryGetCloseOrderCommand(string hostInstrument, bool isOrphan = false);

        int ModifyOrder(int orderId, string instrument, decimal openPrice, decimal stopLoss, decimal takeProfit, bool isOrphan = false);
        int ModifyOrder(int orderId, string instrument, double openPrice, double stopLoss, double takeProfit, bool isOrphan = false);
        MT4.ModifyOrderData TryGetModifyOrderCommand(string hostInstrument, bool isOrphan = false);

        void ReportOrderResult(int commandId, CommandOrderResultType oType, string intrumentName, CommandOrderResult oResult, string commentStr, int ticket, double[] @params);
    }
}
