/*
 * Converts between a TimeSpan and its tick count as a double for slider binding, and rounds values
 * coming back down to whole minutes.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace BelvaNex.Forex.Windows.Controls
{
    public class TimeSpanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => (double)TimeSpan.Parse(value.ToString()).Ticks;
        

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var v = double.Parse(value.ToString());
            var ts = new TimeSpan((long)v);
            // Subtracting the remainder modulo one minute of ticks drops seconds: 9,050,000,000
            // ticks (15 min 5 s) becomes 9,000,000,000, i.e. 00:15:00.
            return new TimeSpan(ts.Ticks - ts.Ticks % 600000000);
        }
    }
}
