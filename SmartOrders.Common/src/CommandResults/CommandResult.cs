using System;
using System.Linq;

#nullable enable
namespace SmartOrders.CommandResults
{
    /// <summary>
    /// Holds information about a result of an executed command from the CommandSink queue.
    /// </summary>
    public class CommandResult
    {
        /// <summary>
        /// Gets the command ID which was used to insert the command into the queue.
        /// </summary>
        public int CommandId { get; private set; }

        /// <summary>
        /// Gets the command's type.
        /// </summary>
        public CommandOrderResultType Type { get; private set; }

        /// <summary>
        /// Gets the instrument name for which the command was used for.
        /// </summary>
        public string InstrumentName { get; private set; }

        /// <summary>
        /// Gets the result from performing the command.
        /// </summary>
        public CommandOrderResult Result { get; private set; }

        /// <summary>
        /// Gets the error message if the command fails, including input arguments for debug purposes.
        /// </summary>
        public string Comment { get; private set; }

        /// <summary>
        /// Gets the affected order ticket.
        /// </summary>
        public int Ticket { get; private set; }

        /// <summary>
        /// Gets the raw data of the affected order.
        /// </summary>
        public double[] Params { get; private set; }

        /// <summary>
        /// Params is stored by reference, not copied.
        /// </summary>
        public CommandResult(int commandId, CommandOrderResultType type, string instrumentName, CommandOrderResult result, string comment, int ticket, double[] @params)
        {
            CommandId = commandId;
            Type = type;
            InstrumentName = instrumentName;
            Result = result;
            Comment = comment;
            Ticket = ticket;
            Params = @params;
        }

        public override string ToString()
        {
            // Comment and Params are left out to keep log lines short.
            return string.Format("C: {0}. {1} - {2}. Ticket: {3}", CommandId, Type, Result, Ticket);
        }
    }
}
