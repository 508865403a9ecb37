using System;

namespace BelvaNex.Forex.Data
{
    /// <summary>
    /// Interface for anything which will be timestamped with creation date .
    /// </summary>
    public interface ITimeStamp
    {
        /// <summary>
        /// Compared with &lt; by TimeStampCache, so mixing local and UTC times would order entries
        /// wrongly.
        /// </summary>
        DateTime TimeStamp { get; }
    }
}
