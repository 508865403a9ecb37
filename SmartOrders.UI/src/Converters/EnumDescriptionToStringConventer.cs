/*
 * Shows an enum value as the text its GetDescription extension returns, and turns text back into a
 * member of the binding's enum type; a failure in either direction is logged at Debug level and
 * replaced by an empty string or zero.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using NLog;

namespace SmartOrders.UI.Converters
{
    class EnumDescriptionToStringConventer : IValueConverter
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                return ((Enum)value).GetDescription();
            }
            catch (Exception e)
            {
                log.Debug("Convert {0} Value: {1}", e.Message, value.ToString());
                return "";
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Enum _value;
            try
            {
                // Nullable.GetUnderlyingType unwraps a nullable enum target so parsing uses the
                // enum type itself; matching of member names ignores case.
                _value = (Enum)Enum.Parse(Nullable.GetUnderlyingType(targetType) ?? targetType, value.ToString(), true);
            }
            catch (Exception e)
            {
                log.Debug("ConvertBack {0}, value: {1}", e.Message, value);
                return 0;
            }
            return _value;
        }
    }
}
