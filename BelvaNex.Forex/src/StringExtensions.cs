/*
 * Returns the first maxLength characters of a string, or the string itself when it is no longer
 * than that.
 */
namespace BelvaNex.Forex;

public static class StringExtensions
{
    public static string TrimToLength(this string text, int maxLength)
    {
        if (text.Length > maxLength) return text.Substring(0, maxLength);
        else return text;
    }
}
