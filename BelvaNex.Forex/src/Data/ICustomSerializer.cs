using System.IO;

namespace BelvaNex.Forex.Data
{
    /// <summary>
    /// Defines implementer to be able to manage custom serialization through
    /// passed BinaryWriter/BinaryReader
    /// </summary>
    public interface ICustomSerializer
    {
        /// <summary>
        /// Serialize and Deserialize must write and read fields in the same order.
        /// </summary>
        void Serialize(BinaryWriter writer);
        void Deserialize(BinaryReader reader);
    }
}
