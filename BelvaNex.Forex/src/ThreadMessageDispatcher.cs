/*
 * Runs queued actions one at a time on whichever thread calls Run; Post adds actions from any
 * thread.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace BelvaNex.Forex;

public class ThreadMessageDispatcher
{
    private BlockingCollection<Action> actionQueue;
    private CancellationTokenSource tokenSource;

    public ThreadMessageDispatcher()
    {
        actionQueue = new BlockingCollection<Action>();
        tokenSource = new CancellationTokenSource();
    }

    public void Stop()
    {
        tokenSource.Cancel();
    }

    public void Run()
    {
        while (true)
        {
            // Blocks while the queue is empty; after Stop, Take throws OperationCanceledException,
            // which is how Run exits, and an exception thrown by an action also ends it.
            Action action = actionQueue.Take(tokenSource.Token);
            action();
        }
    }

    public void Post(Action action)
    {
        actionQueue.Add(action);
    }

    public void Send(Action action)
    {

    }
}
