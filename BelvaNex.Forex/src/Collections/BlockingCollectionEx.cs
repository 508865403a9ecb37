/*
 * Adds a Clear extension to BlockingCollection that empties it by taking and discarding items
 * until TryTake reports none are left.
 */
using System;
using System.Collections.Concurrent;

namespace BelvaNex.Forex.Collections
{
    public static class BlockingCollectionEx
    {
        public static void Clear<T>(this BlockingCollection<T> blockingCollection)
        {
            if (blockingCollection == null) throw new ArgumentNullException(nameof(blockingCollection));

            T dequeuedObj;

            while (blockingCollection.TryTake(out dequeuedObj)) { }
        }
    }
}
