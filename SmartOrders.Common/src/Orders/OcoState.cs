/*
 * Tracks one OCO pair while it runs, using the leg IDs to tell its phase. Both IDs non-zero means
 * both orders are placed, exactly one zero names the leg to close, and both zero means finished. A
 * pair of command ids is matched against results to record when each opening-pending command has
 * been handled. Flags record failure, clearing and a sent notification.
 */
using SmartOrders.MT4;
using System;

#nullable enable
namespace SmartOrders.Orders
{
    public class OcoState
    {
        public bool UnwantedRemovalNotificationHasBeenSent { get; set; }

        public bool HasBeenCleared { get; set; }

        public bool OpeningPendingsHasFailed { get; set; }

        public OCO Oco { get; private set; }

        public Tuple<int, int> CommandsIds { get; set; }

        private Tuple<bool, bool> openPendingCommandHandled;

        public OcoState(OCO oco)
        {
            Oco = oco;
            CommandsIds = Tuple.Create<int, int>(0, 0);
            openPendingCommandHandled = Tuple.Create<bool, bool>(false, false);
        }

        public bool IsFinished()
        {
            return (Oco.FirstOrder.ID == 0 && Oco.SecondOrder.ID == 0);
        }

        public bool OrdersFilled()
        {
            return (Oco.FirstOrder.ID != 0 && Oco.SecondOrder.ID != 0);
        }

        public bool OpeningPendingsHasBeenHandled()
        {
            return (openPendingCommandHandled.Item1 && openPendingCommandHandled.Item2);
        }

        /// <summary>
        /// Replaces the immutable tuple, setting the slot whose command id matches. Example: with
        /// CommandsIds (12, 13), passing 13 gives (false, true). If both ids are equal, as with the
        /// initial (0, 0), one call marks both slots.
        /// </summary>
        public void MarkPendingAsHandled(int id)
        {
            if (id == CommandsIds.Item1)
                openPendingCommandHandled = Tuple.Create<bool, bool>(true, openPendingCommandHandled.Item2);
            if (id == CommandsIds.Item2)
                openPendingCommandHandled = Tuple.Create<bool, bool>(openPendingCommandHandled.Item1, true);
        }

        public OrderData? GetOrderToBeClosed()
        {
            if (Oco.FirstOrder.ID == 0 && Oco.SecondOrder.ID != 0)
                return Oco.SecondOrder;
            if (Oco.FirstOrder.ID != 0 && Oco.SecondOrder.ID == 0)
                return Oco.FirstOrder;
            return null;
        }

        public override string ToString()
        {
            return string.Format(
                "IsFinished: {0}, OpenPendingHasFailed: {1}, OrdersFilled: {2}, CommandsIds: {3}, OCO.ID1: {4}, OCO.ID2: {5} OCO.ID: {6}",
                IsFinished(),
                OpeningPendingsHasFailed,
                OrdersFilled(),
                CommandsIds,
                Oco.FirstOrder.ID,
                Oco.SecondOrder.ID,
                Oco.ID);
        }
    }
}
