/*
 * Describes the outcome of trading commands and turns it into notification text. A CommandResult
 * carries a CommandId, a Type from CommandOrderResultType, a Result from CommandOrderResult, a
 * ticket, a comment and a double Params array whose slots are named by CommandResultParameters.
 * IsOwnerOfCommandAndDelete lets a component that tracks its own command ids claim results and
 * drop an id once a finishing result arrives. GetNotificationText maps each type and result pair
 * to a short text, a long text and a success flag, formatting prices with the instrument's digit
 * count.
 */
using System.Collections.Generic;

namespace SmartOrders
{
    namespace CommandResults
    {
        /// <summary>
        /// Error is 0, so a default-initialised value reads as a failure.
        /// </summary>
        public enum CommandOrderResult
        {
            Error = 0,
            OK = 1,
            /// <summary>
            /// For a market open, GetNotificationText treats this as an order that was filled but
            /// whose SL/TP was not set. For Close, Delete and OpenPending it is reported like OK,
            /// and for ModifyOrder like Error.
            /// </summary>
            OpenOKModifyError = 2
        }

        /// <summary>
        /// Only the types listed in IsOwnerOfCommandAndDelete end a command. CloseAllBegin, Close,
        /// DeleteAllBegin, Delete and ModifyOrder leave the id in place.
        /// </summary>
        public enum CommandOrderResultType
        {
            Generic = 0,
            OpenMarket = 1,
            OpenMarketWithSL = 2,
            OpenPending = 3,
            CloseAllBegin = 4,
            CloseAllEnd = 5,
            Close = 6,
            DeleteAllBegin = 7,
            DeleteAllEnd = 8,
            Delete = 9,
            ModifyOrder = 10,
            CloseSingle = 11,
            DeleteSingle = 12
        }

        public static class CommandResultExtensions
        {
            /// <summary>
            /// Returns true if command id of commandResult is in owner list of commands.
            /// Removes the command id from collection if commandResult finishes the command.
            /// </summary>
            public static bool IsOwnerOfCommandAndDelete(this CommandResult commandResult, ICollection<int> commands)
            {
                // Ownership is decided by CommandId alone; Type only decides whether the id is
                // then removed.
                bool rv = commands.Contains(commandResult.CommandId);
                // Example: with commands {5, 7}, a CloseAllBegin result for id 5 returns true and
                // leaves {5, 7}; a later CloseAllEnd for id 5 returns true and leaves {7}.
                if (rv
                    && 
                        (
                            commandResult.Type == CommandOrderResultType.Generic
                        ||
                            commandResult.Type == CommandOrderResultType.OpenMarket
                        ||
                            commandResult.Type == CommandOrderResultType.OpenMarketWithSL
                        ||
                            commandResult.Type == CommandOrderResultType.OpenPending
                        ||
                            commandResult.Type == CommandOrderResultType.DeleteAllEnd
                        ||
                            commandResult.Type == CommandOrderResultType.CloseSingle
                        ||
                            commandResult.Type == CommandOrderResultType.DeleteSingle
                        ||
                            commandResult.Type == CommandOrderResultType.CloseAllEnd
                        )
                    )
                {
                    // The caller's collection is changed in place, so later results with the same
                    // id return false. ICollection.Remove drops only one occurrence if the id was
                    // added twice.
                    commands.Remove(commandResult.CommandId);
                }

                return rv;
            }

            /// <summary>
            /// Method returns text associated with given result. If report type is
            /// not supported false is returned.
            /// </summary>
            public static bool GetNotificationText(this CommandResult result, InstrumentInfo ii, out string shortDescription, out string longDescription, out bool success)
            {
                // All outputs are reset first, so an unsupported type returns false with empty
                // texts and success false.
                shortDescription = string.Empty;
                longDescription = string.Empty;
                success = false;

                // Handled types are Close, CloseSingle, Delete, DeleteSingle, OpenMarket,
                // OpenMarketWithSL, OpenPending and ModifyOrder. Generic and the Begin/End types
                // fall to default.
                switch (result.Type)
                {
                    case CommandOrderResultType.Close:
                    case CommandOrderResultType.CloseSingle:
                        switch (result.Result)
                        {
                            case CommandOrderResult.OK:
                            case CommandOrderResult.OpenOKModifyError:
                                shortDescription = string.Format("Zlecenie rynkowe #{0} zostało zamknięte", result.Ticket);
                                // The prefix is added only when the IsPartialClose slot equals
                                // exactly 1. Example: LotSize 0.5, ClosePrice 1.23456, Digits 5
                                // and partial 1 give "PARTIAL CLOSE 0.5 EURUSD @ 1.23456". The lot
                                // size uses culture-dependent default formatting.
                                longDescription = string.Format("{3}CLOSE {0} {1} @ {2}", result.Params[CommandResultParameters.LotSize], result.InstrumentName, FormatPrice(result.Params[CommandResultParameters.ClosePrice], ii), (result.Params[CommandResultParameters.IsPartialClose] == 1 ? "PARTIAL " : ""));
                                success = true;
                                break;
                            case CommandOrderResult.Error:
                                shortDescription = string.Format("Nie można zamknąć zlecenia #{0}", result.Ticket);
                                longDescription = string.Format("Nie można zamkąć zlecenia #{0} - {1}", result.Ticket, result.Comment);
                                success = false;
                                break;
                        }
                        break;
                    case CommandOrderResultType.Delete:
                    case CommandOrderResultType.DeleteSingle:
                        switch (result.Result)
                        {
                            case CommandOrderResult.OK:
                            case CommandOrderResult.OpenOKModifyError:
                                shortDescription = string.Format("Zlecenie oczekujące #{0} zostało usunięte", result.Ticket);
                                // The Cmd slot is stored as a double and cast through int to
                                // OrderCommand, so any fraction is truncated; values outside the
                                // known commands print as "INVALID".
                                longDescription = string.Format("DELETE {0} {1} {2} @ {3}", OrderCommandToString((SmartOrders.MT4.OrderCommand)(int)result.Params[CommandResultParameters.Cmd]), result.Params[CommandResultParameters.LotSize], result.InstrumentName, FormatPrice(result.Params[CommandResultParameters.OpenPrice], ii));
                                success = true;
                                break;
                            case CommandOrderResult.Error:
                                shortDescription = string.Format("Nie można usunąć zlecenia #{0}", result.Ticket);
                                longDescription = string.Format("Nie można usunąć zlecenia #{0} - {1}", result.Ticket, result.Comment);
                                success = false;
                                break;
                        }
                        break;
                    case CommandOrderResultType.OpenMarket:
                    case CommandOrderResultType.OpenMarketWithSL:
                        switch (result.Result)
                        {
                            case CommandOrderResult.OK:
                                shortDescription = string.Format("Zlecenie rynkowe #{0} zostało wykonane", result.Ticket);
                                // The SL/TP part brings its own trailing space, which is why the
                                // format has no space before "wykonany". Example: SL 1.1000 with
                                // no TP gives "... @ MARKET SL: 1.1000 wykonany po 1.1050".
                                longDescription = string.Format("{0} {1} {2} @ MARKET {3}wykonany po {4}", OrderCommandToString((SmartOrders.MT4.OrderCommand)(int)result.Params[CommandResultParameters.Cmd]), result.Params[CommandResultParameters.LotSize], result.InstrumentName, FormatStopLossTakeProfit(result.Params[CommandResultParameters.StopLoss], result.Params[CommandResultParameters.TakeProfit], ii), FormatPrice(result.Params[CommandResultParameters.OpenPrice], ii));
                                success = true;
                                break;
                            case CommandOrderResult.OpenOKModifyError:
                                shortDescription = string.Format("Zlecenie rynkowe #{0} zostało wykonane. Błąd SL/TP", result.Ticket);
                                longDescription = string.Format("{0} {1} {2} @ MARKET (SL/TP nie zostały ustawione) wykonany po {3}", OrderCommandToString((SmartOrders.MT4.OrderCommand)(int)result.Params[CommandResultParameters.Cmd]), result.Params[CommandResultParameters.LotSize], result.InstrumentName, FormatPrice(result.Params[CommandResultParameters.OpenPrice], ii));
                                // Reported as a failure even though the order was opened.
                                success = false;
                                break;
                            case CommandOrderResult.Error:
                                shortDescription = string.Format("Zlecenie rynkowe nie zostało wykonane");
                                // FormatOrderCommandResult reads ii.InstrumentName, so this branch
                                // needs a non-null ii, unlike the FormatPrice calls.
                                longDescription = string.Format("Zlecenie o parametrach {0} nie zostało wykonane", FormatOrderCommandResult(result.Params, ii));
                                success = false;
                                break;
                        }
                        break;
                    case CommandOrderResultType.OpenPending:
                        switch (result.Result)
                        {
                            case CommandOrderResult.OK:
                            case CommandOrderResult.OpenOKModifyError:
                                shortDescription = string.Format("Zlecenie oczekujące #{0} zostało otwarte", result.Ticket);
                                longDescription = string.Format("{0} {1} {2} @ {3} {4}", OrderCommandToString((SmartOrders.MT4.OrderCommand)(int)result.Params[CommandResultParameters.Cmd]), result.Params[CommandResultParameters.LotSize], result.InstrumentName, FormatPrice(result.Params[CommandResultParameters.OpenPrice], ii), FormatStopLossTakeProfit(result.Params[CommandResultParameters.StopLoss], result.Params[CommandResultParameters.TakeProfit], ii));
                                success = true;
                                break;
                            case CommandOrderResult.Error:
                                shortDescription = string.Format("Zlecenie oczekujące nie zostało otwarte");
                                longDescription = string.Format("Błąd - {0}", result.Comment);
                                success = false;
                                break;
                        }
                        break;
                    case CommandOrderResultType.ModifyOrder:
                        switch (result.Result)
                        {
                            case CommandOrderResult.OK:
                                shortDescription = string.Format("Zlecenie #{0} zostało zmodyfikowane", result.Ticket);
                                // alwaysShowLevels is true here, so a level set to 0 shows as
                                // "---" instead of being left out.
                                longDescription = string.Format("{0} {1} {2} @ {3} {4}", OrderCommandToString((SmartOrders.MT4.OrderCommand)(int)result.Params[CommandResultParameters.Cmd]), result.Params[CommandResultParameters.LotSize], result.InstrumentName, FormatPrice(result.Params[CommandResultParameters.OpenPrice], ii), FormatStopLossTakeProfit(result.Params[CommandResultParameters.StopLoss], result.Params[CommandResultParameters.TakeProfit], ii, true));
                                success = true;
                                break;
                            case CommandOrderResult.Error:
                            // For a modify, OpenOKModifyError counts as a failed modification.
                            case CommandOrderResult.OpenOKModifyError:
                                shortDescription = string.Format("Zlecenie nie zostało zmodyfikowane");
                                longDescription = string.Format("Błąd - {0}", result.Comment);
                                success = false;
                                break;
                        }
                        break;
                    default:
                        // The outputs keep the empty and false values set above.
                        return false;
                }

                return true;
            }
            /// <summary>
            /// A level of 0 means it is not set, and it is omitted unless alwaysShowLevels is true.
            /// Example: SL 1.2345, TP 0 and Digits 4 give "SL: 1.2345 "; with alwaysShowLevels they
            /// give "SL: 1.2345 TP: --- ".
            /// </summary>
            private static string FormatStopLossTakeProfit(double stopLoss, double takeProfit, InstrumentInfo ii, bool alwaysShowLevels = false)
            {
                System.Text.StringBuilder builder = new System.Text.StringBuilder();
                
                if (stopLoss != 0 || alwaysShowLevels)
                {
                    if (stopLoss == 0)
                    {
                        builder.Append("SL: --- ");
                    }
                    else
                    {
                        builder.Append("SL: ");
                        builder.Append(FormatPrice(stopLoss, ii));
                        builder.Append(" ");
                    }
                }
                
                if (takeProfit != 0 || alwaysShowLevels)
                {
                    if (takeProfit == 0)
                    {
                        builder.Append("TP: --- ");
                    }
                    else
                    {
                        builder.Append("TP: ");
                        builder.Append(FormatPrice(takeProfit, ii));
                        builder.Append(" ");
                    }
                }

                return builder.ToString();
            }

            /// <summary>
            /// Any value not listed, including undefined casts from Params, maps to "INVALID".
            /// </summary>
            private static string OrderCommandToString(SmartOrders.MT4.OrderCommand orderCommand)
            {
                switch (orderCommand)
                {
                    case SmartOrders.MT4.OrderCommand.Buy:
                        return "BUY";
                    case SmartOrders.MT4.OrderCommand.BuyLimit:
                        return "BUY LIMIT";
                    case SmartOrders.MT4.OrderCommand.BuyStop:
                        return "BUY STOP";
                    case SmartOrders.MT4.OrderCommand.Sell:
                        return "SELL";
                    case SmartOrders.MT4.OrderCommand.SellLimit:
                        return "SELL LIMIT";
                    case SmartOrders.MT4.OrderCommand.SellStop:
                        return "SELL STOP";
                    default:
                        return "INVALID";
                }
            }

            /// <summary>
            /// Uses the instrument name from ii, not result.InstrumentName, and dereferences ii
            /// without a null check.
            /// </summary>
            private static string FormatOrderCommandResult(double[] @params, InstrumentInfo ii)
            {
                string cmd = OrderCommandToString((SmartOrders.MT4.OrderCommand)(int)@params[CommandResultParameters.Cmd]);
                double lotSize = @params[CommandResultParameters.LotSize];

                return cmd + " " + lotSize.ToString() + " " + ii.InstrumentName;
            }

            /// <summary>
            /// Uses fixed-point format "F" plus Digits, so Digits 5 turns 1.234567 into "1.23457".
            /// A null ii falls back to the default ToString.
            /// </summary>
            private static string FormatPrice(decimal price, InstrumentInfo ii)
            {
                return ii != null ? price.ToString("F" + ii.Digits) : price.ToString();
            }

            private static string FormatPrice(double price, InstrumentInfo ii)
            {
                return ii != null ? price.ToString("F" + ii.Digits) : price.ToString();
            }
        }

        /// <summary>
        /// Index constants into CommandResult.Params. The static constructor sets them once, and
        /// the private setters keep other code from changing them.
        /// </summary>
        public class CommandResultParameters
        {
            public static int OpenPrice { get; private set; }
            public static int ClosePrice { get; private set; }
            public static int StopLoss { get; private set; }
            public static int TakeProfit { get; private set; }
            public static int LotSize { get; private set; }
            public static int Cmd { get; private set; }
            public static int IsPartialClose { get; private set; }

            static CommandResultParameters()
            {
                OpenPrice = 0;
                ClosePrice = 1;
                StopLoss = 2;
                TakeProfit = 3;
                LotSize = 4;
                Cmd = 5;
                IsPartialClose = 6;
            }
        }

        /// <summary>
        /// The Params array is sized for 16 slots, of which CommandResultParameters names indexes 0
        /// to 6.
        /// </summary>
        public class CommandResultParametersInfo
        {
            public static int ParametersCount { get; private set; }
            static CommandResultParametersInfo()
            {
                ParametersCount = 16;
            }
        }
    }
}
