using System;
using System.IO;

namespace BelvaNex.Forex.Network
{
    /// <summary>
    /// Prepares packet data for transfer
    /// </summary>
    public interface IPacketPreparer
    {
        /// <summary>
        /// Returns the writer holding the packet data written by the delegate, together with the
        /// id.
        /// </summary>
        BinaryWriter Prepare(Action<BinaryWriter> prepareDelegate, int packetId);
    }
}
