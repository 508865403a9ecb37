/*
 * Maps an integer to Visible or Collapsed, with IsInversed choosing whether a nonzero or a zero
 * value counts as visible.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using NLog;

namespace SmartOrders.UI.Converters
{
    public class IntegerToVisibilityConverter : IValueConverter
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        private bool isInversed = false;

        public bool IsInversed
        {
            get { return isInversed; }
            set { isInversed = value; }
        }

        private object GetVisibility(object value)
        {
            // Only a boxed int passes; a long, a string or null returns UnsetValue, so the binding
            // uses its FallbackValue or the property default.
            if ((value is int) == false)
            {
                return DependencyProperty.UnsetValue;
            }
            int iValue = (int)value;

            // With IsInversed false, 3 gives Visible and 0 gives Collapsed; with IsInversed true,
            // 0 gives Visible and 3 gives Collapsed.
            if (iValue != 0 && !IsInversed)
            {
                return Visibility.Visible;
            }
            else if (iValue == 0 && IsInversed)
            {
                return Visibility.Visible;
            }
            return Visibility.Collapsed;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return GetVisibility(value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
