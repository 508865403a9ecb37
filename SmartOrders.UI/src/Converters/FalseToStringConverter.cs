/*
 * Shows the converter parameter text only when the bound boolean is false; a true value yields
 * null, and anything other than a boolean with a string parameter throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace SmartOrders.UI.Converters
{
    public class FalseToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Both type checks must pass before the casts below; a null parameter fails the string
            // test and also throws.
            if (value is bool && parameter is string)
            {
                if (!(bool)value)
                    return (parameter as string);
                else
                    return null; // Not false, fallback
            }
            else
                throw new InvalidOperationException("The value must be a boolean and parameter must be a string");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
