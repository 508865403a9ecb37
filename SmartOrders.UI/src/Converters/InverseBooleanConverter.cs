/*
 * Negates a boolean in both directions and refuses any target type other than bool.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace SmartOrders.UI.Converters
{
    [ValueConversion(typeof(Boolean), typeof(Boolean))]
    public class InverseBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The comparison is exact, so a nullable bool target also throws; a null value fails
            // the cast below.
            if (targetType != typeof(Boolean))
                throw new InvalidOperationException("The target must be a boolean");
            return !(bool)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (targetType != typeof(Boolean))
                throw new InvalidOperationException("The target must be a boolean");
            return !(bool)value;
        }
    }
}
