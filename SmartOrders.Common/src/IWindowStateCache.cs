using System;

namespace SmartOrders
{
    /// <summary>
    /// Interface of window state cache.
    /// </summary>
    public interface IWindowStateCache
    {
        /// <summary>
        /// Indexer.
        /// </summary>
        IWindowState this[IntPtr index] { get; }
        
        /// <summary>
        /// Add handle as key with its IWindowState.
        /// </summary>
        void Add(IntPtr key, IWindowState value);

        /// <summary>
        /// Try to get state for passed handle.
        /// </summary>
        /// <param name="key">Handle</param>
        /// <param name="value">out IWindowState value</param>
        bool TryGetValue(IntPtr key, out IWindowState value);

        /// <summary>
        /// Remove state associated with handle.
        /// </summary>
        void Remove(IntPtr key);

        /// <summary>
        /// Checks caches for non valid handles.
        /// </summary>
        void ClearObsolete();
    }
}
