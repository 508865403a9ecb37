namespace BelvaNex.Forex.Network
{
    /// <summary>
    /// Socket client which can be disconnected
    /// </summary>
    public interface ISocketClient
    {
        /// <summary>
        /// Receivers get this contract in OnSubscribed and can use it to drop the connection.
        /// </summary>
        void Disconnect();
    }
}
