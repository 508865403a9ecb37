using BelvaNex.Forex.Data;
using System;
using System.Collections.Generic;

namespace BelvaNex.Forex.Collections
{
    /// <summary>
    /// Meant to hold cached timestamped values. Cache replacement happens only if new
    /// value is timestamped newer than old value.
    /// </summary>
    /// <typeparam name="TKey">Type of key</typeparam>
    /// <typeparam name="TValue">Type of value</typeparam>
    public class TimeStampCache<TKey, TValue> : ITimeStampCache<TKey, TValue>, ICache<TKey, TValue> where TValue : ITimeStamp
    {
        public Int32 Count
        {
            get
            {
                return cache.Count;
            }
        }

        public TValue this[TKey key]
        {
            get
            {
                // Throws KeyNotFoundException for an absent key; use TryGetValue to avoid that.
                return cache[key];
            }
        }

        /// <summary>
        /// Tries to add timestamped value to storage. Value will
        /// be replaced if timestamp is newer than old stored value with the same key.
        /// </summary>
        /// <param name="key">Key</param>
        /// <param name="value">Value</param>
        public Boolean TryAdd(TKey key, TValue value)
        {
            if (cache.ContainsKey(key))
            {
                // A strictly newer timestamp is needed; an equal timestamp keeps the existing
                // value and returns false.
                if (cache[key].TimeStamp < value.TimeStamp)
                {
                    // Remove then Add has the same effect as assigning through the indexer.
                    cache.Remove(key);
                    cache.Add(key, value);

                    return true;
                }
                else return false;
            }
            else
            {
                cache.Add(key, value);

                return true;
            }
        }

        /// <summary>
        /// Gets value from cache
        /// </summary>
        /// <param name="key">Key</param>
        /// <param name="value">Found value will be returned here</param>
        public Boolean TryGetValue(TKey key, out TValue value)
        {
            return cache.TryGetValue(key, out value);
        }

        public void Remove(TKey key)
        {
            cache.Remove(key);
        }

        private readonly Dictionary<TKey, TValue> cache = new Dictionary<TKey, TValue>();
    }
}
