using BelvaNex.Forex.Data;

namespace BelvaNex.Forex.Collections
{
    /// <summary>
    /// Cache that keeps, per key, the value with the newest time stamp.
    /// </summary>
    public interface ITimeStampCache<TKey, TValue> : ICache<TKey, TValue> where TValue : ITimeStamp
    {
        int Count { get; }
        TValue this[TKey key] { get; }
    }
}
