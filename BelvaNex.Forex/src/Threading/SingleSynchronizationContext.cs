/*
 * Runs every callback posted or sent to it on one dedicated background thread started by the
 * constructor. Post and Send enqueue items under queueMutex and set queueEvent; the worker waits
 * on that event, takes one item at a time and runs it outside the lock. Send blocks until its item
 * has run and rethrows its exception, or runs inline when already on the worker thread. The queue
 * is bounded by maxTaskQueueCount, and Dispose stops the worker through stopEvent.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.Threading;

namespace BelvaNex.Forex.Threading
{
    public sealed class SingleSynchronizationContext : SynchronizationContext, IDisposable
    {
        public String Name { get; set; }
        private readonly Thread workThread;
        private readonly Queue<ContextCallbackItem> callbackQueue;
        private readonly object queueMutex;
        private readonly ManualResetEventSlim queueEvent;
        private readonly ManualResetEventSlim stopEvent;
        private int myThreadId;
        /// <summary>
        /// int.MaxValue by default, which leaves the queue effectively unbounded.
        /// </summary>
        private int maxTaskQueueCount;

        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        public SingleSynchronizationContext() : this(int.MaxValue)
        {

        }

        public SingleSynchronizationContext(int maxTaskQueueCount)
        {
            Name = String.Empty;
            this.maxTaskQueueCount = maxTaskQueueCount;

            callbackQueue = new Queue<ContextCallbackItem>();
            queueMutex = new object();
            queueEvent = new ManualResetEventSlim(false);
            stopEvent = new ManualResetEventSlim(false);
            workThread = new Thread(Run);
            workThread.Name = "Synchronization context thread";
            workThread.IsBackground = true;
            workThread.Start();
        }

        public event Action QueueOverflow;

        private void Run()
        {
            myThreadId = Thread.CurrentThread.ManagedThreadId;
            while (true)
            {
                // Checked on each pass, so items still queued at stop are never run.
                if (stopEvent.Wait(0))
                {
                    return;
                }
                ContextCallbackItem callback = null;
                // The timed wait lets the loop recheck stopEvent at least every 500 ms when idle.
                bool dataPresent = queueEvent.Wait(500);
                if (dataPresent)
                {
                    lock (queueMutex)
                    {
                        if (callbackQueue.Count > 0)
                        {
                            callback = callbackQueue.Dequeue();
                        }
                        // Reset only once the queue is empty, so the event stays set while items
                        // remain.
                        if (callbackQueue.Count == 0) queueEvent.Reset();
                    }
                }

                if (callback != null) InvokeCallback(callback);
            }
        }

        private void InvokeCallback(ContextCallbackItem callbackItem)
        {
            try
            {
                callbackItem.Callback(callbackItem.State);
            }
            catch (Exception ex)
            {
                // Catching keeps the worker alive; only Send reads the stored exception.
                callbackItem.SetException(ex);
            }
            finally
            {
                // Set in finally so a waiting Send wakes even when the callback threw.
                if (callbackItem.FinishedHandle != null) callbackItem.FinishedHandle.Set();
            }
        }

        public override SynchronizationContext CreateCopy()
        {
            // Copies share this instance, and so share the same thread and queue.
            return this;
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            var postSuccessful = AddCallbackToQueueWithLock(new ContextCallbackItem(d, state, ExecutionType.Post));
            // On overflow, e.g. a limit of 3 with 3 items queued, all pending items are dropped
            // and replaced by one that raises QueueOverflow and then disposes this context on the
            // worker thread.
            if(!postSuccessful) {
                lock(queueMutex) {
                    callbackQueue.Clear();
                    callbackQueue.Enqueue(new ContextCallbackItem(_ => {
                        OnQueueOverflow();
                        Dispose();
                    }, null, ExecutionType.Post));
                }
            }
        }

        private void OnQueueOverflow()
        {
            // The local copy means a concurrent unsubscribe cannot null the delegate between the
            // check and the call.
            var queueOverflow = QueueOverflow;
            if (queueOverflow != null) queueOverflow();
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            // On the worker thread the callback runs inline, since queueing it and waiting would
            // block the only thread that could run it.
            if (myThreadId == Thread.CurrentThread.ManagedThreadId) {
                d(state);
            } else {
                var cbi = new ContextCallbackItem(d, state, ExecutionType.Send);
                var postSuccessful = AddCallbackToQueueWithLock(cbi);
                // Unlike Post, a full queue makes Send throw and leaves the queue intact.
                if(!postSuccessful) {
                    throw new InvalidOperationException("Could not add task to queue, because it has too many elements (" + callbackQueue.Count + ")");
                }
                cbi.FinishedHandle.Wait();
                if(cbi.Exception != null) throw cbi.Exception;
            }
        }

        private bool AddCallbackToQueueWithLock(ContextCallbackItem cbi)
        {
            lock (queueMutex)
            {
                var isOverflowed = !(callbackQueue.Count < maxTaskQueueCount);
                if(isOverflowed) {
                    return false;
                }
                callbackQueue.Enqueue(cbi);
                queueEvent.Set();
                return true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        private void Dispose(bool disposing)
        {
            // Setting stopEvent is all the finalizer path does; the worker exits at its next
            // check.
            stopEvent.Set();

            if (disposing)
            {
                GC.SuppressFinalize(this);
                // The events are disposed only if the worker ended within 1 s, since a running
                // worker still waits on them.
                if (workThread.Join(1000))
                {
                    stopEvent.Dispose();
                    queueEvent.Dispose();
                }
            }
        }

        ~SingleSynchronizationContext()
        {
            Dispose(false);
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
