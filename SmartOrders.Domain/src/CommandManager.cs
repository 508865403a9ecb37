/*
 * Queues outgoing trading commands (order sends, single-order closes and modifications, close-all
 * and delete-all requests) and short log lines until a polling consumer collects them one at a
 * time through the TryGet methods, and passes reported command results on to registered sinks.
 * Each enqueue method trims string lengths and takes an id from one shared counter. It then
 * appends the command to a FIFO queue: a queue per instrument name for sends, closes and modifies,
 * a separate orphan queue when isOrphan is set, and a single queue for each bulk kind and for log
 * lines. Every TryGet removes the oldest entry or returns null when there is none. All queue
 * access runs inside the inherited mutex lock. An order send is held back while a close is pending
 * for the same instrument or orphan queue.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using NLog;
using SmartOrders.CommandResults;
using SmartOrders.MT4;

namespace SmartOrders.Domain
{
    /// <summary>
    /// Uses mutex, sinkHelper and CheckIfDisposed from its base class. Every queue below is read
    /// and written only inside lock(mutex).
    /// </summary>
    public class CommandManager : UnkeyedManagerBase<ICommandSink>, ICommandManager
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();
        
        /// <summary>
        /// Pending log lines, each at most 98 characters long.
        /// </summary>
        private readonly Queue<string> logMessages;
        /// <summary>
        /// Pending order sends keyed by instrument name as stored, at most 50 characters. A key's
        /// queue is created on its first send and is never removed, so it stays in the dictionary
        /// after being drained.
        /// </summary>
        private readonly Dictionary<string, Queue<OrderSendData>> orderMessagesByInstrument;
        private readonly Queue<BridgeCommandData> closeAllMessages;
        private readonly Queue<CloseAllData> closeAllForInstrumentMessages;
        private readonly Queue<BridgeCommandData> deleteAllMessages;
        private readonly Queue<DeleteAllData> deleteAllForInstrumentMessages;
        private readonly Dictionary<string, Queue<CloseOrderData>> closeOrderMessages;
        private readonly Dictionary<string, Queue<ModifyOrderData>> modifyOrderMessages;
        /// <summary>
        /// Commands flagged isOrphan share these three queues whatever their instrument, so they
        /// come out in request order across instruments.
        /// </summary>
        private readonly Queue<OrderSendData> orphansOrderMessages;
        private readonly Queue<CloseOrderData> orphansCloseOrderMessages;
        private readonly Queue<ModifyOrderData> orphansModifyOrderMessages;
        /// <summary>
        /// Shared by every command kind, so ids are unique across all queues. The first id handed
        /// out is 1.
        /// </summary>
        private int lastCommandId;

        public CommandManager()
        {
            logMessages = new Queue<string>();
            orderMessagesByInstrument = new Dictionary<string, Queue<OrderSendData>>();
            closeAllMessages = new Queue<BridgeCommandData>();
            closeAllForInstrumentMessages = new Queue<CloseAllData>();
            deleteAllMessages = new Queue<BridgeCommandData>();
            deleteAllForInstrumentMessages = new Queue<DeleteAllData>();
            closeOrderMessages = new Dictionary<string, Queue<CloseOrderData>>();
            modifyOrderMessages = new Dictionary<string, Queue<ModifyOrderData>>();
            orphansOrderMessages = new Queue<OrderSendData>();
            orphansCloseOrderMessages = new Queue<CloseOrderData>();
            orphansModifyOrderMessages = new Queue<ModifyOrderData>();
            lastCommandId = 0;
        }

        /// <summary>
        /// A null message throws before the lock is taken. A 120-character message is stored as its
        /// first 98 characters.
        /// </summary>
        public void LogMessage(string message)
        {
            if (message == null) throw new ArgumentNullException("message");

            lock (mutex)
            {
                if (message.Length > 98)
                {
                    message = message.Substring(0, 98);
                }

                logMessages.Enqueue(message);
            }
        }

        /// <summary>
        /// Returns null when nothing is pending, so callers can tell "no message" apart from an
        /// empty string.
        /// </summary>
        public string TryGetLogMessageCommand()
        {
            lock (mutex)
            {
                if (logMessages.Count > 0)
                {
                    return logMessages.Dequeue();
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Widens whole-number stop loss and take profit to decimal exactly (30 becomes 30m) and
        /// delegates to the decimal overload.
        /// </summary>
        public int OrderSend(
            string instrumentName,
            OrderCommand cmd,
            decimal volume,
            decimal price,
            int slippage,
            int stopLoss,
            int takeProfit,
            SlTpUnit slTpUnit,
            string comment,
            int magicNumber,
            DateTime expiration,
            bool isOrphan = false)
        {
            return OrderSend(instrumentName, cmd, volume, price, slippage, (decimal)stopLoss, (decimal)takeProfit, slTpUnit, comment, magicNumber, expiration, isOrphan);
        }

        public int OrderSend(
            string instrumentName,
            OrderCommand cmd,
            decimal volume,
            decimal price,
            int slippage,
            decimal stopLoss,
            decimal takeProfit,
            SlTpUnit slTpUnit,
            string comment,
            int magicNumber,
            DateTime expiration,
            bool isOrphan = false)
        {
            if (instrumentName == null) throw new ArgumentNullException("instrumentName");

            lock (mutex)
            {
                // The truncated name becomes the dictionary key, so the consumer must ask for an
                // instrument by the same stored name.
                if (instrumentName.Length > 50)
                {
                    instrumentName = instrumentName.Substring(0, 50);
                }

                // A null comment is passed through unchanged. One longer than 64 characters keeps
                // its first 64.
                if (comment != null)
                {
                    if (comment.Length > 64)
                    {
                        comment = comment.Substring(0, 64);
                    }
                }

                // The id is drawn inside the lock, and every enqueue method uses the same lock, so
                // ids rise in the same order in which commands are queued.
                var commandId = CreateNewCommandId();
                var cmdData = new OrderSendData(
                    commandId,
                    instrumentName,
                    cmd,
                    volume,
                    price,
                    slippage,
                    stopLoss,
                    takeProfit,
                    slTpUnit,
                    comment,
                    magicNumber,
                    expiration);

                Queue<OrderSendData> queue;

                if (!isOrphan)
                {
                    // Creates the instrument's queue on its first order and then reads it back
                    // from the dictionary.
                    if (!orderMessagesByInstrument.TryGetValue(instrumentName, out queue))
                    {
                        orderMessagesByInstrument[instrumentName] = new Queue<OrderSendData>();
                        queue = orderMessagesByInstrument[instrumentName];
                    }
                }
                else
                {
                    queue = orphansOrderMessages;
                }

                queue.Enqueue(cmdData);
                log.Debug("Order queued: " + commandId + " " + instrumentName);

                return commandId;
            }
        }

        /// <summary>
        /// With isOrphan false, hostInstrument must be non-null, because Dictionary.TryGetValue
        /// throws on a null key. With isOrphan true, hostInstrument is only used in the log text.
        /// </summary>
        public OrderSendData TryGetOrderSendCommand(string hostInstrument, bool isOrphan = false)
        {
            lock (mutex)
            {
                Queue<OrderSendData> queue;

                if (!isOrphan)
                {
                    if (!orderMessagesByInstrument.TryGetValue(hostInstrument, out queue))
                        return null;
                }
                else
                {
                    queue = orphansOrderMessages;
                }

                // When orders are waiting but a close is pending for the same instrument, the
                // check below returns null and leaves the orders queued. They come out only after
                // TryGetCloseOrderCommand has drained that close queue, so the pending close is
                // handed out before the held orders.
                if (queue.Count > 0)
                {
                    // Check if close is pending for this instrument
                    if (HasCloseCommandsInQueueImpl(hostInstrument, isOrphan))
                    {
                        log.Debug("Not sending send command because close queue is not empty for " + (isOrphan ? "orphan" : hostInstrument));
                        return null; // Wait before sending new commands
                    }

                    var cmdData = queue.Dequeue();

                    // Logs every parameter before handing the command over. The expiration is
                    // written as short date plus long time in the current culture.
                    log.Info("Przetwarzanie złożenia zlecenia z parametrami: Symbol {0}, OrderCommand {1}, Volume {2}," +
                        " Price {3}, Slippage {4}, SL {5}, TP {6}, Comment {7}, Magic number {8}, Expiration {9}",
                        cmdData.InstrumentName,
                        cmdData.Command.ToString(),
                        cmdData.Volume,
                        cmdData.Price,
                        cmdData.Slippage,
                        cmdData.StopLoss,
                        cmdData.TakeProfit,
                        cmdData.Comment,
                        cmdData.MagicNumber,
                        cmdData.Expiration.ToShortDateString() + " " + cmdData.Expiration.ToLongTimeString());

                    return cmdData;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Takes no lock itself. It is called only from inside lock(mutex) in
        /// TryGetOrderSendCommand. A missing instrument key counts as "no pending closes".
        /// </summary>
        private bool HasCloseCommandsInQueueImpl(string hostInstrument, bool isOrphan)
        {
            if (isOrphan)
            {
                return orphansCloseOrderMessages.Count > 0;
            }
            else
            {
                if (!closeOrderMessages.TryGetValue(hostInstrument, out Queue<CloseOrderData> queue))
                    return false;

                return queue.Count > 0;
            }
        }

        /// <summary>
        /// All instruments share one queue, so these requests come out in request order. They are
        /// not held back by the per-instrument send or close queues.
        /// </summary>
        public int CloseAllForInstrument(string instrumentName)
        {
            if (instrumentName == null) throw new ArgumentNullException("instrumentName");

            lock (mutex)
            {
                var commandId = CreateNewCommandId();

                if (instrumentName.Length > 50)
                {
                    instrumentName = instrumentName.Substring(0, 50);
                }

                closeAllForInstrumentMessages.Enqueue(new CloseAllData(commandId, instrumentName));

                return commandId;
            }
        }

        /// <summary>
        /// Returns the oldest request, carrying the instrument name as truncated when it was
        /// queued.
        /// </summary>
        public CloseAllData TryGetCloseAllForInstrumentCommand()
        {
            lock (mutex)
            {
                if (closeAllForInstrumentMessages.Count > 0)
                {
                    var data = closeAllForInstrumentMessages.Dequeue();

                    log.Info("Przetwarzanie zamknięcia wszystkich otwartych zleceń dla instrumentu " + data.Instrument);

                    return data;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Queues a CloseAllData whose instrument is null in a queue separate from the
        /// per-instrument close-all queue.
        /// </summary>
        public int CloseAll()
        {
            lock (mutex)
            {
                var commandId = CreateNewCommandId();

                closeAllMessages.Enqueue(new CloseAllData(commandId, null));

                return commandId;
            }
        }

        /// <summary>
        /// Hands the entry back typed as BridgeCommandData, the element type of closeAllMessages.
        /// </summary>
        public BridgeCommandData TryGetCloseAllCommand()
        {
            lock (mutex)
            {
                if (closeAllMessages.Count > 0)
                {
                    log.Info("Przetwarzanie zamknięcia wszystkich otwartych zleceń");

                    return closeAllMessages.Dequeue();
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Works like CloseAllForInstrument, but uses its own queue, which is drained by
        /// TryGetDeleteAllForInstrumentCommand.
        /// </summary>
        public int DeleteAllForInstrument(string instrumentName)
        {
            if (instrumentName == null) throw new ArgumentNullException("instrumentName");

            lock (mutex)
            {
                var commandId = CreateNewCommandId();

                if (instrumentName.Length > 50)
                {
                    instrumentName = instrumentName.Substring(0, 50);
                }

                deleteAllForInstrumentMessages.Enqueue(new DeleteAllData(commandId, instrumentName));

                return commandId;
            }
        }

        public DeleteAllData TryGetDeleteAllForInstrumentCommand()
        {
            lock (mutex)
            {
                if (deleteAllForInstrumentMessages.Count > 0)
                {
                    var data = deleteAllForInstrumentMessages.Dequeue();

                    log.Info("Przetwarzanie zamknięcia wszystkich oczekujących zleceń dla instrumentu " + data.Instrument);

                    return data;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Stores a CloseAllData in the delete-all queue. Consumers tell it apart from a close-all
        /// by which TryGet method returned it, not by its type.
        /// </summary>
        public int DeleteAll()
        {
            lock (mutex)
            {
                var commandId = CreateNewCommandId();

                deleteAllMessages.Enqueue(new CloseAllData(commandId, null));

                return commandId;
            }
        }

        public BridgeCommandData TryGetDeleteAllCommand()
        {
            lock (mutex)
            {
                if (deleteAllMessages.Count > 0)
                {
                    log.Info("Przetwarzanie zamknięcia wszystkich oczekujących zleceń");

                    return deleteAllMessages.Dequeue();
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Queues the close with a volume of zero through the volume overload.
        /// </summary>
        public int CloseOrder(int orderId, string instrument, bool isOrphan = false)
        {
            return CloseOrder(orderId, 0m, instrument, isOrphan);
        }

        /// <summary>
        /// The decimal volume is converted to the nearest double for CloseOrderData, so 0.1m is
        /// stored as the double nearest 0.1.
        /// </summary>
        public int CloseOrder(int orderId, decimal volume, string instrument, bool isOrphan = false)
        {
            if (instrument == null) throw new ArgumentNullException("instrument");

            lock (mutex)
            {
                if (instrument.Length > 50)
                {
                    instrument = instrument.Substring(0, 50);
                }

                var commandId = CreateNewCommandId();

                Queue<CloseOrderData> queue;
                if (!isOrphan)
                {
                    // Creates and registers the instrument's close queue on first use. Order sends
                    // for that instrument wait while it is non-empty.
                    if (!closeOrderMessages.TryGetValue(instrument, out queue))
                    {
                        queue = new Queue<CloseOrderData>();
                        closeOrderMessages[instrument] = queue;
                    }
                }
                else
                {
                    queue = orphansCloseOrderMessages;
                }

                queue.Enqueue(new CloseOrderData(commandId, orderId, (double)volume));

                log.Debug("Added close order command: {0}, order: {1}, cmd: {2}, v: {3}", instrument, orderId, commandId, volume);

                return commandId;
            }
        }

        /// <summary>
        /// Draining this queue is what lets TryGetOrderSendCommand release order sends for the same
        /// instrument, or for orphans when isOrphan is set.
        /// </summary>
        public CloseOrderData TryGetCloseOrderCommand(string hostInstrument, bool isOrphan = false)
        {
            lock (mutex)
            {
                Queue<CloseOrderData> queue;

                if (!isOrphan)
                {
                    if (!closeOrderMessages.TryGetValue(hostInstrument, out queue))
                        return null;
                }
                else
                {
                    queue = orphansCloseOrderMessages;
                }

                if (queue.Count > 0)
                {
                    var cmdData = queue.Dequeue();

                    log.Info("Przetwarzanie zamknięcia zlecenia z parametrami: OrderId {0}, Volume {1}", cmdData.Order, cmdData.Volume);

                    return cmdData;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Converts the decimal prices to double and delegates. The conversion may round values
        /// that double cannot hold exactly.
        /// </summary>
        public int ModifyOrder(int orderId, string instrument, decimal openPrice, decimal stopLoss, decimal takeProfit, bool isOrphan = false)
        {
            return ModifyOrder(orderId, instrument, (double)openPrice, (double)stopLoss, (double)takeProfit, isOrphan);
        }

        public int ModifyOrder(int orderId, string instrument, double openPrice, double stopLoss, double takeProfit, bool isOrphan = false)
        {
            if (instrument == null) throw new ArgumentNullException("instrument");

            lock (mutex)
            {
                if (instrument.Length > 50)
                {
                    instrument = instrument.Substring(0, 50);
                }

                var commandId = CreateNewCommandId();

                Queue<ModifyOrderData> queue;
                if (!isOrphan)
                {
                    // Creates and registers the instrument's modify queue on first use. Unlike
                    // order sends, modifies are never held back by pending closes.
                    if (!modifyOrderMessages.TryGetValue(instrument, out queue))
                    {
                        queue = new Queue<ModifyOrderData>();
                        modifyOrderMessages[instrument] = queue;
                    }
                }
                else
                {
                    queue = orphansModifyOrderMessages;
                }

                queue.Enqueue(new ModifyOrderData(commandId, orderId, openPrice, stopLoss, takeProfit));

                log.Debug("Added modify order command: {0}, {1}, {2}. Price: {3}. SL: {4}. TP: {5}",
                    instrument, orderId, commandId, openPrice, stopLoss, takeProfit);

                return commandId;
            }
        }

        /// <summary>
        /// Hands out modifies in FIFO order whether or not closes or sends are pending for the same
        /// instrument.
        /// </summary>
        public ModifyOrderData TryGetModifyOrderCommand(string hostInstrument, bool isOrphan = false)
        {
            lock (mutex)
            {
                Queue<ModifyOrderData> queue;

                if (!isOrphan)
                {
                    if (!modifyOrderMessages.TryGetValue(hostInstrument, out queue))
                        return null;
                }
                else
                {
                    queue = orphansModifyOrderMessages;
                }

                if (queue.Count > 0)
                {
                    var cmdData = queue.Dequeue();

                    log.Info("Przetwarzanie modyfikacji zlecenia z parametrami: OrderId {0}, OpenPrice {1}, SL {2}, TP {3}",
                        cmdData.Order, cmdData.OpenPrice, cmdData.StopLoss, cmdData.TakeProfit);

                    return cmdData;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Checks disposal, then notifies every unkeyed sink. The lambda builds a new CommandResult
        /// for each sink. The sinks run while the lock is held, so enqueue and TryGet calls from
        /// other threads wait until every sink has returned.
        /// </summary>
        public void ReportOrderResult(int commandId, CommandOrderResultType oType, string instrumentName, CommandOrderResult oResult, string commentStr, int ticket, double[] @params)
        {
            lock (mutex)
            {
                CheckIfDisposed();

                log.Debug("Calling OnCommandResult for all sinks");
                sinkHelper.CallAllUnkeyedSinks(sink => sink.OnCommandResult(new CommandResult(commandId, oType, instrumentName, oResult, commentStr, ticket, @params)), "OnCommandResult");
            }
        }

        /// <summary>
        /// Interlocked.Increment makes the counter atomic even outside the lock. After int.MaxValue
        /// the next id wraps to int.MinValue.
        /// </summary>
        private int CreateNewCommandId()
        {
            return Interlocked.Increment(ref lastCommandId);
        }
    }
}
