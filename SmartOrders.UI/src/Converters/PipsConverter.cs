/*
 * Turns a decimal pip amount into whole-number text for display and parses edited text back into a
 * decimal.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;

namespace SmartOrders.UI.Converters
{
    [ValueConversion(typeof(string), typeof(decimal))]
    public class PipsConverter : IValueConverter
    {
        public PipsConverter() { }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only string targets are accepted, and a null value is rejected before the decimal
            // unboxing below.
            if (targetType != typeof(string)) throw new ArgumentException("targetType");
            if (value == null) throw new ArgumentNullException("value");

            // The value must be a boxed decimal, or this throws InvalidCastException; values
            // outside the int range throw OverflowException in the cast below.
            decimal val = (decimal)value;

            // Truncates toward zero, so 12.7 shows as 12 and -3.9 as -3.
            return ((int)val).ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (targetType != typeof(decimal)) throw new ArgumentException("targetType");
            if(value == null) throw new ArgumentNullException("value");
            string pipString = (string)value;

            decimal pipValue;
            // Parsing uses the thread's current culture, not the culture argument.
            bool hasSuccessed = decimal.TryParse(pipString, out pipValue);

            if (hasSuccessed)
            {
                return pipValue;
            }
            else
            {
                // Unparsable text falls back to 0.1 rather than zero.
                return 0.1m;//the minimum value
            }
        }
    }
}
