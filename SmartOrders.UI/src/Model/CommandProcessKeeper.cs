/*
 * Tracks a send cycle with three states. OnOrderSend moves Ready to WaitingForCommands,
 * OnCommandCompleted with zero commands left moves that to WaitingForOrders, and OnOrdersUpdated
 * moves WaitingForOrders back to Ready. A call made in any other state leaves the state unchanged,
 * so callers must make these calls in this order. Every transition stamps stateTime, which lets
 * OnOrdersUpdated release a WaitingForCommands state that has lasted too long.
 */
using System;
using NLog;

namespace SmartOrders.UI.Model
{
    public class CommandProcessKeeper
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        private CommandProcessState currentState;
        /// <summary>
        /// Reset by every SetState call and read only by the one-minute staleness check in
        /// OnOrdersUpdated.
        /// </summary>
        private DateTime stateTime;

        public CommandProcessKeeper(CommandProcessState initialState)
        {
            currentState = initialState;
            stateTime = DateTime.Now;
        }

        public CommandProcessState GetState()
        {
            return currentState;
        }


        public bool IsReadyState()
        {
            return currentState == CommandProcessState.Ready;
        }

        public void OnOrdersUpdated()
        {
            if (currentState == CommandProcessState.WaitingForOrders)
            {
                SetState(CommandProcessState.Ready);
            }

            if (currentState == CommandProcessState.WaitingForCommands)
            {
                var now = DateTime.Now;
                // Example: if WaitingForCommands was entered 65 seconds ago, an orders update
                // moves the state to Ready; after 50 seconds, the same update leaves it unchanged.
                if ((now - stateTime) > TimeSpan.FromMinutes(1))
                {
                    log.Debug("Jumping status from 'waiting for commands' to 'ready', because it is stale for over 1 minute");
                    SetState(CommandProcessState.Ready);
                }
            }
        }
        public void OnOrderSend()
        {
            if (currentState == CommandProcessState.Ready)
            {
                SetState(CommandProcessState.WaitingForCommands);
            }
        }

        public void OnCommandCompleted(int commandsInSet)
        {
            if (currentState == CommandProcessState.WaitingForCommands && commandsInSet == 0)
            {
                SetState(CommandProcessState.WaitingForOrders);
            }
        }

        private void SetState(CommandProcessState newState)
        {
            currentState = newState;
            stateTime = DateTime.Now;
        }
    }
}
