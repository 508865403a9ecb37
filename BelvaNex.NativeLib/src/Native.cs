using System;

namespace BelvaNex.NativeLib
{
    /// <summary>
    /// Splits a message parameter into its low and high 16-bit words.
    /// </summary>
    public static class Native
    {
        public static int LoWord(IntPtr value)
        {
            return unchecked((int)(long)value) & 0xFFFF;
        }

        public static int HiWord(IntPtr value)
        {
            return (unchecked((int)(long)value) >> 16) & 0xFFFF;
        }
    }
}
