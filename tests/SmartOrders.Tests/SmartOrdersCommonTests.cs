/*
 * Checks the order-domain helpers one at a time: capital and PnL sums, the notification texts and
 * command ownership of command results, order comparison flags and instrument name conversion. Two
 * builders make a fixed EURUSD order and a command result with fixed parameters. Each test then
 * varies only the field it is about.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using SmartOrders.CommandResults;
using SmartOrders.Domain.Utils;
using SmartOrders.Enums;
using SmartOrders.MT4;
using SmartOrders.Orders;
using Xunit;

namespace SmartOrders.Tests
{
    public class SmartOrdersCommonTests
    {
        /// <summary>
        /// Only stop loss and profit can vary, so Compare sees no other difference between two
        /// orders built here.
        /// </summary>
        private static Meta4Order Order(int ticket, decimal sl = 0m, decimal profit = 10m)
            => new Meta4Order("EURUSD", ticket, OrderCommand.Buy, 1m, 1.085m, sl, 0m, 1.086m, profit, 10, -3m, -2m, new DateTime(2026, 12, 14, 10, 0, 0));

        private static CommandResult Result(CommandOrderResultType type, CommandOrderResult result, string comment = "")
        {
            // The array is indexed by the CommandResultParameters positions, so it must be
            // ParametersCount long.
            var p = new double[CommandResultParametersInfo.ParametersCount];
            p[CommandResultParameters.OpenPrice] = 1.085;
            p[CommandResultParameters.ClosePrice] = 1.09;
            p[CommandResultParameters.StopLoss] = 1.08;
            p[CommandResultParameters.LotSize] = 0.1;
            // A Sell command makes the texts read SELL. IsPartialClose set to 1 makes the close
            // text read PARTIAL CLOSE.
            p[CommandResultParameters.Cmd] = (int)OrderCommand.Sell;
            p[CommandResultParameters.IsPartialClose] = 1;
            // Command id 7 matches the list in the ownership test, and ticket 5 shows up as #5 in
            // every notification text.
            return new CommandResult(7, type, "EURUSD", result, comment, 5, p);
        }

        [Fact]
        public void CapitalHelperAddsPnLSwapsAndCommissionsToBalance()
        {
            var capital = new CapitalHelper();
            capital.UpdateBlance(1000m);
            capital.UpdateTotalPnL(50m);
            capital.UpdateTotalCosts(-2m, -3m);
            // 1000 + 50 - 2 - 3 = 1045, and the total PnL already carries the costs: 50 - 5 = 45.
            Assert.Equal(1045m, capital.GetEquity());
            Assert.Equal(45m, capital.GetTotalPnL());
        }

        [Fact]
        public void CapitalHelperSumsOnlyTheOrdersOfASelectiveClose()
        {
            var capital = new CapitalHelper();
            capital.UpdateTotalPnL(100m);
            capital.UpdateTotalCosts(-5m, -5m);
            capital.UpdateOrderPnL(1, 20m);
            capital.UpdateOrderPnL(2, 30m);
            capital.UpdateOrderPnL(3, -7m);
            // This second update of order 1 replaces its 20 with 25 rather than adding to it.
            capital.UpdateOrderPnL(1, 25m);
            var selective = new CloseOnParamOrder(AdvancedOrderType.CloseOnResult, null, 10m, OrderCondition.GreaterEqual,
                false, false, false, new List<Meta4Order> { Order(1), Order(3), Order(9) });
            // Orders 1 and 3 give 25 - 7 = 18. Order 9 has no recorded PnL and adds nothing, and
            // order 2 is left out because it is not in the close.
            Assert.Equal(18m, capital.GetOrdersPnL(selective));
            var closeAllMarket = new CloseOnParamOrder(AdvancedOrderType.CloseOnResult, null, 10m, OrderCondition.GreaterEqual,
                false, true, false, null);
            // With the sixth argument true and no order list, the sum is the total PnL after
            // costs: 100 - 5 - 5 = 90.
            Assert.Equal(90m, capital.GetOrdersPnL(closeAllMarket));
        }

        [Fact]
        public void NotificationTextsTellOpenedClosedModifiedAndFailedOrders()
        {
            // Invariant culture prints decimals with a dot, so the expected strings hold whatever
            // the machine's culture.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            var eurusd = new InstrumentInfo("EURUSD", 0.00001m, 5, 100000m, 1.08m, 1.09m, 1m, 0m, 0m, 0m, 0.01m);
            // Joins title, body and success flag into one string, or gives "none" when
            // GetNotificationText reports nothing to show.
            string Text(CommandOrderResultType type, CommandOrderResult result, string comment = "")
                => Result(type, result, comment).GetNotificationText(eurusd, out var title, out var text, out var success)
                    ? title + " | " + text + " | " + success : "none";

            // Prices print with five decimals, the digit count given to the instrument, and the
            // lot size 0.1 comes from the parameter array.
            Assert.Equal("Zlecenie rynkowe #5 zostało wykonane | SELL 0.1 EURUSD @ MARKET SL: 1.08000 wykonany po 1.08500 | True",
                Text(CommandOrderResultType.OpenMarket, CommandOrderResult.OK));
            // The order opened but its stops failed, so the SL is left out of the text and the
            // success flag is false.
            Assert.Equal("Zlecenie rynkowe #5 zostało wykonane. Błąd SL/TP | SELL 0.1 EURUSD @ MARKET (SL/TP nie zostały ustawione) wykonany po 1.08500 | False",
                Text(CommandOrderResultType.OpenMarketWithSL, CommandOrderResult.OpenOKModifyError));
            Assert.Equal("Zlecenie rynkowe nie zostało wykonane | Zlecenie o parametrach SELL 0.1 EURUSD nie zostało wykonane | False",
                Text(CommandOrderResultType.OpenMarket, CommandOrderResult.Error));
            Assert.Equal("Zlecenie rynkowe #5 zostało zamknięte | PARTIAL CLOSE 0.1 EURUSD @ 1.09000 | True",
                Text(CommandOrderResultType.CloseSingle, CommandOrderResult.OK));
            Assert.Equal("Zlecenie #5 zostało zmodyfikowane | SELL 0.1 EURUSD @ 1.08500 SL: 1.08000 TP: ---  | True",
                Text(CommandOrderResultType.ModifyOrder, CommandOrderResult.OK));
            // A failed modification carries the result's comment into the body.
            Assert.Equal("Zlecenie nie zostało zmodyfikowane | Błąd - invalid stops {130} | False",
                Text(CommandOrderResultType.ModifyOrder, CommandOrderResult.OpenOKModifyError, "invalid stops {130}"));
            Assert.Equal("none", Text(CommandOrderResultType.CloseAllBegin, CommandOrderResult.OK));
        }

        [Fact]
        public void OwnerKeepsItsCommandUntilTheFinishingResult()
        {
            var commands = new List<int> { 7 };
            // Intermediate results of command 7 are claimed as owned but leave the id in the list.
            Assert.True(Result(CommandOrderResultType.CloseAllBegin, CommandOrderResult.OK).IsOwnerOfCommandAndDelete(commands));
            Assert.True(Result(CommandOrderResultType.Close, CommandOrderResult.OK).IsOwnerOfCommandAndDelete(commands));
            Assert.Equal(new[] { 7 }, commands);
            Assert.True(Result(CommandOrderResultType.CloseAllEnd, CommandOrderResult.OK).IsOwnerOfCommandAndDelete(commands));
            Assert.Empty(commands);
            // Once the finishing result has removed the id, a repeat of that result is no longer
            // claimed.
            Assert.False(Result(CommandOrderResultType.CloseAllEnd, CommandOrderResult.OK).IsOwnerOfCommandAndDelete(commands));
        }

        [Fact]
        public void CompareSeparatesImportantChangesFromProfitMoves()
        {
            var before = Order(1);
            Assert.True(before.Compare(Order(1)).IsEqual());
            var profitMove = before.Compare(Order(1, profit: 12m));
            Assert.False(profitMove.IsEqual());
            Assert.False(profitMove.HasImportantChange());
            Assert.True(profitMove.HasUnimportantChange());
            // An SL change yields exactly SLChanged plus ImportantChange; the profit move beside
            // it adds no flag of its own.
            Assert.Equal(Meta4OrderCompareResults.SLChanged | Meta4OrderCompareResults.ImportantChange,
                before.Compare(Order(1, sl: 1.08m, profit: 12m)));
        }

        [Fact]
        public void InstrumentNamesConvertBetweenDisplayAndTerminalForms()
        {
            Assert.Equal("EURUSD", InstrumentConverter.ConvertToMT4Format("eur/usd"));
            Assert.Equal("EUR/USD", InstrumentConverter.ConvertFromMT4Format("eurusd"));
            // A name with a suffix passes through unchanged in both directions, while an empty
            // name is rejected.
            Assert.Equal("DE30.f", InstrumentConverter.ConvertToMT4Format("DE30.f"));
            Assert.Equal("DE30.f", InstrumentConverter.ConvertFromMT4Format("DE30.f"));
            Assert.Throws<ArgumentException>(() => InstrumentConverter.ConvertFromMT4Format(""));
        }
    }
}
