/*
 * Shortens a StringBuilder in place to at most maxLength characters and returns it for chaining.
 */
using System.Text;

namespace BelvaNex.Forex;

public static class StringBuilderExtensions
{
    public static StringBuilder TrimToLength(this StringBuilder sb, int maxLength)
    {
        if (sb.Length > maxLength) sb.Remove(maxLength, sb.Length - maxLength);
        return sb;
    }
}
