/*
 * Converts instrument names between the slash-separated form and the MT4 symbol form. Names ending
 * in ".f" pass through unchanged in both directions, and null or empty names throw.
 */
using System;

namespace SmartOrders.Domain.Utils
{
    public static class InstrumentConverter
    {
        static string[] ForbiddenMT4Chars = new[] { "/" };
        static string Slash = "/";
        static int CurrencyShortcutLength = 3;

        public static string ConvertToMT4Format(string instrument)
        {
            if (instrument == null) throw new ArgumentNullException("instrument");
            if (instrument == "") throw new ArgumentException("Instrument name can't be empty", "instrument");

            if (instrument.EndsWith(".f"))
            {
                return instrument; // return cfd index name in original form, in mt4 it ends with .f
            }
            else
            {
                // Strips each forbidden character and upper-cases the rest, so "eur/usd" becomes
                // "EURUSD".
                foreach (var ch in ForbiddenMT4Chars)
                {
                    instrument = instrument.Replace(ch, string.Empty);
                }

                return instrument.ToUpper();
            }
        }

        public static string ConvertFromMT4Format(string instrument)
        {
            if (instrument == null) throw new ArgumentNullException("instrument");
            if (instrument == "") throw new ArgumentException("Instrument name can't be empty", "instrument");

            if (instrument.EndsWith(".f"))
            {
                return instrument; // return cfd index name in original form, in mt4 it ends with .f
            }
            else
            {
                // Upper-cases the name and inserts a slash after the first three characters:
                // "eurusd" becomes "EUR/USD" and "EUR" becomes "EUR/". A name shorter than three
                // characters throws ArgumentOutOfRangeException from Insert.
                return instrument
                    .ToUpper()
                    .Insert(CurrencyShortcutLength, Slash);
            }
        }
    }
}
