/*
 * Formats a decimal price as fixed-point text, taking the digit count from the converter
 * parameter; converting back is not supported.
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;

namespace SmartOrders.UI.Converters
{
    [ValueConversion(typeof(decimal), typeof(string))]
    public class PriceConverter : IValueConverter
    {
        #region Constructors

        public PriceConverter() { }
        #endregion

        #region IValueConverter Members

        private static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A missing InstrumentInfo is only logged. The parameter is then cast to int as the
            // digit count.
            InstrumentInfo instrInfo = parameter as InstrumentInfo;
            if (instrInfo == null)
            {
                log.Debug("Converting price without IInfo");
            }

            // These checks run after the InstrumentInfo test, so a null parameter is logged first
            // and then throws.
            if (targetType != typeof(string)) throw new NotImplementedException();
            if (value == null) throw new ArgumentNullException();
            if (parameter == null) throw new ArgumentNullException();

            decimal val;

            try
            {
                // A value that is not a boxed decimal, such as a boxed double or int, fails to
                // unbox and is shown as zero instead of throwing.
                val = (decimal)value;
            }
            catch
            {
                val = 0m;
            }

            // Builds a fixed-point format: a parameter of 5 gives "{0:F5}", so 1.2345 shows as
            // "1.23450".
            string format = string.Format("{{0:F{0}}}", (int)parameter);
            // The current culture sets the decimal separator here, not the culture argument.
            return string.Format(format, val);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any two-way binding that pushes text back through this converter throws.
            throw new NotImplementedException();
        }

        #endregion
    }
}
