using System;

namespace BelvaNex.Forex.Network
{
    /// <summary>
    /// Receives notifications from a socket client
    /// </summary>
    public interface ISocketClientReceiver
    {
        void Disconnected(bool graceful, Exception exception);
        void DataReceived(ArraySegment<byte> buffer);
        void DataSent(int bytesSent);
        /// <summary>
        /// Called once per successful Subscribe, on the sync context when one is set.
        /// </summary>
        void OnSubscribed(ISocketClient socketClient);
    }
}
