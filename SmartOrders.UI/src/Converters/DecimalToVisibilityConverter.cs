/*
 * Turns a numeric binding value into Visible when it is above zero and Hidden otherwise, and
 * accepts text ending in "k" by stripping that letter before parsing; the class can also be used
 * directly as a markup extension in XAML.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace SmartOrders.UI.Converters
{
    [ValueConversion(typeof(decimal), typeof(Visibility))]
    public class DecimalToVisibilityConverter : MarkupExtension, IValueConverter
    {
        public DecimalToVisibilityConverter()
        {
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (targetType != typeof(System.Windows.Visibility))
            {
                throw new ArgumentException("Unsupported target type");
            }
            decimal val = default(decimal);
            // A value such as "5k" is read as 5, not 5000, because the suffix is only removed;
            // since only the sign decides the result, this gives the same visibility.
            if (value.ToString().EndsWith("k"))
            {
                val = System.Convert.ToDecimal(value.ToString().Replace("k", ""));
            }
            else
            {
                val = System.Convert.ToDecimal(value);
            }
            // Hidden, unlike Collapsed, keeps the element's layout space, so a zero or negative
            // value leaves a gap instead of moving neighbouring elements.
            if (val > decimal.Zero)
                return Visibility.Visible;
            else
                return Visibility.Hidden;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return new DecimalToVisibilityConverter();
        }
    }
}
