/*
 * Holds one callback queued on SingleSynchronizationContext, with its state and mode. Send items
 * get a FinishedHandle for the waiting caller and keep any exception the callback threw so it can
 * be rethrown on that caller's thread; Post items have no handle.
 */
using System;
using System.Threading;

namespace BelvaNex.Forex.Threading
{
    internal class ContextCallbackItem
    {
        public SendOrPostCallback Callback { get; private set; }
        public ExecutionType ExecType { get; private set; }
        public Exception Exception { get; private set; }
        public ManualResetEventSlim FinishedHandle { get; private set; }
        public object State { get; private set; }

        public ContextCallbackItem(SendOrPostCallback callback, object state, ExecutionType execType)
        {
            Callback = callback;
            ExecType = execType;
            State = state;
            Exception = null;
            
            if (execType == ExecutionType.Send) FinishedHandle = new ManualResetEventSlim(false);
        }

        public void SetException(Exception exc)
        {
            Exception = exc;
        }
    }
}
