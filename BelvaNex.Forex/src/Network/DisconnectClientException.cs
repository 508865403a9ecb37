/*
 * Exception type with the usual message and inner-exception constructors; [Serializable] plus the
 * protected SerializationInfo constructor let it take part in binary serialization.
 */
using System;
using System.Runtime.Serialization;

namespace BelvaNex.Forex.Network
{
    [Serializable]
    public class DisconnectClientException : Exception
    {
        public DisconnectClientException()
        {
        }

        public DisconnectClientException(string message) : base(message)
        {
        }

        public DisconnectClientException(string message, Exception inner) : base(message, inner)
        {
        }

        protected DisconnectClientException(
          SerializationInfo info,
          StreamingContext context)
            : base(info, context)
        {
        }
    }
}
