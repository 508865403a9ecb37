namespace BelvaNex.Forex.Threading
{
    /// <summary>
    /// Selects whether work is queued to a SynchronizationContext or run while the caller waits.
    /// </summary>
    public enum ExecutionType
    {
        /// <summary>
        ///  SynchronizationContext.Post is asynchronous
        /// </summary>
        Post,

        /// <summary>
        ///  SynchronizationContext.Send is synchronous 
        /// </summary>
        Send
    }
}
