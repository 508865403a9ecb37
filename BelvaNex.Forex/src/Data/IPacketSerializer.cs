using System.IO;

namespace BelvaNex.Forex.Data
{
    /// <summary>
    /// Serializer responsible for converting packets into a byte construct <br/>
    /// in order for them to be transmitted over TCP/IP
    /// </summary>
    public interface IPacketSerializer
    {
        /// <summary>
        /// Turns a packet into a byte construct in order to be transmitted over TCP/IP
        /// </summary>
        /// <returns>the prepared packet</returns>
        BinaryWriter Serialize();

        /// <summary>
        /// Converts a byte construct into a packet
        /// </summary>
        /// <param name="reader">the byte construct as BinaryReader</param>
        void Deserialize(BinaryReader reader);
    }
}
