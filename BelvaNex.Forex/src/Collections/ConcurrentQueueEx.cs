/*
 * Adds a Clear extension to ConcurrentQueue that empties it by dequeuing and discarding items
 * until TryDequeue finds nothing.
 */
using System;
using System.Collections.Concurrent;

namespace BelvaNex.Forex.Collections
{
    public static class ConcurrentQueueEx
    {
        public static void Clear<T>(this ConcurrentQueue<T> concurrentQueue)
        {
            if (concurrentQueue == null) throw new ArgumentNullException(nameof(concurrentQueue));

            T dequeuedObj;

            while (concurrentQueue.TryDequeue(out dequeuedObj)) { }
        }
    }
}
