namespace BelvaNex.Forex.Collections
{
    /// <summary>
    /// Key-value cache
    /// </summary>
    /// <typeparam name="TKey">Type of key</typeparam>
    /// <typeparam name="TValue">Type of value</typeparam>
    public interface ICache<TKey, TValue>
    {
        /// <summary>
        /// Returns false when the value was not stored.
        /// </summary>
        bool TryAdd(TKey key, TValue value);
        bool TryGetValue(TKey key, out TValue value);
        void Remove(TKey key);
    }
}
