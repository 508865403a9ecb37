/*
 * Converts Unix timestamps in whole seconds since 1970-01-01 into DateTime values.
 */
using System;

namespace BelvaNex.Forex;

public static class DateTimeEx
{
	public static readonly DateTime Epoch = new DateTime(1970, 1, 1);

    public static DateTime FromUnixTime(int unixTime)
    {
        return Epoch.AddSeconds(unixTime);
    }

	public static DateTime FromUnixTime(int unixTime, DateTimeKind kind)
	{
		// Keeps the ticks and only relabels Kind, so no time-zone shift is applied.
		return new DateTime(FromUnixTime(unixTime).Ticks, kind);
	}
}
