/*
 * Derives a 64-bit key from a seed through fixed integer arithmetic, and returns a null seed as
 * null without computing anything.
 */
namespace DoM.ProxyBridge.Security
{
    public static class AuthKeyGenerator
    {
        public static long? Generate(long? seed)
        {
            return (!seed.HasValue) ? seed : GenerateKey(seed.Value);
        }

        private static long GenerateKey(long seed)
        {
            // The byte and short casts keep only the seed's low 8 and 16 bits.
            return seed * 19L * (byte)seed * (short)seed % 150503L * (seed % 17L - seed % 13L);
        }
    }
}
