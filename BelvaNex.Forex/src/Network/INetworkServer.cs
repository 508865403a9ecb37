using System;

namespace BelvaNex.Forex.Network
{
    /// <summary>
    /// Server which can be started and stopped
    /// </summary>
    public interface INetworkServer : IDisposable
    {
        /// <summary>
        /// Start and Stop are lifetime controls; Dispose comes from IDisposable.
        /// </summary>
        void Start();
        void Stop();
    }
}
