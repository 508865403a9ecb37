/*
 * Provides one shared key object whose IEquatable Equals returns false for every argument, itself
 * included, so comparisons through IEquatable never treat it as equal to anything.
 */
using System;

namespace SmartOrders.Domain
{
    public sealed class SinkInvalidKey : IEquatable<SinkInvalidKey>
    {
        private static SinkInvalidKey key = new SinkInvalidKey();

        private SinkInvalidKey()
        {
        }

        public bool Equals(SinkInvalidKey other)
        {
            return false;
        }

        public static SinkInvalidKey Key
        {
            get
            {
                return key;
            }
        }
    }
}
