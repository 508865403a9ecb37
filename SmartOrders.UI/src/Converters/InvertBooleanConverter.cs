/*
 * Negates a boolean in both directions with no target type check; a null or non-boolean value
 * throws on the cast.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace SmartOrders.UI.Converters
{
    [ValueConversion(typeof(bool), typeof(bool))]
    public class InvertBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool val = (bool)value;
            return !val;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool val = (bool)value;
            return !val;
        }
    }
}
