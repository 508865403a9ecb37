/*
 * Turns a DateTime into whole seconds since DateTimeEx.Epoch, ignoring Kind.
 */
using System;

namespace BelvaNex.Forex;

public static class DateTimeExtensions
{
    public static int ToUnixTime(this DateTime time)
    {
		// The long cast drops fractions toward zero, e.g. 1.9 s after the epoch gives 1.
		return (int)(long)(time - DateTimeEx.Epoch).TotalSeconds;
    }
}
