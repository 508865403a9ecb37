using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Controls;
using System.Text.RegularExpressions;

namespace SmartOrders.UI.Converters
{
    public class SizeConverter : IValueConverter
    {
        #region Constructors

        public SizeConverter() { }
        #endregion

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (targetType != typeof(string)) throw new ArgumentException("targetType");

            decimal val = (decimal)value;
            int ival = (int)val;
            // Drops the remainder below a thousand: 1,999 shows as "1k" and 500 as "0k".
            ival = ival - ival % 1000;
            ival = ival / 1000;
            // Uses "M" only for whole millions: 2,000,000 gives "2M", but 1,500,000 gives "1500k".
            if (ival >= 1000 && ival % 1000 == 0) return (ival / 1000).ToString() + "M";
            else return ival.ToString() + "k";
        }

        /// <summary>
        /// Matches a number, optionally with a decimal point, followed by an optional space and a k
        /// or m unit, in either case, anywhere in the text.
        /// </summary>
        static readonly Regex valueRegex = new Regex(@"(?<val>\d*\.?\d+) *(?<unit>[kKmM])");

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (targetType != typeof(decimal)) throw new ArgumentException("targetType");
            string strVal = (string)value;
            int ival;
            // Plain numbers are taken as units, floored to thousands; anything below 1,000 gives
            // 0.
            if (int.TryParse(strVal, out ival))
            {
                if (ival < 1000) return 0m;
                return (decimal)(ival - ival % 1000);
            }
            else
            {
                Match m = valueRegex.Match(strVal);
                if (m.Success)
                {
                    try
                    {
                        decimal val = decimal.Parse(m.Groups["val"].Value, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture);
                        string newSize = m.Groups["unit"].Value.ToLowerInvariant();
                        if (newSize == "k") val = val * 1000;
                        else if (newSize == "m") val = val * 1000000;
                        // Overflow, for example from very large "m" values, throws and falls back
                        // to the minimum value.
                        return val;
                    }
                    catch
                    {
                        // Parse failures and text without a unit both fall back to 0.1.
                        return 0.1m;//the minimum value
                    }
                }
                else return 0.1m;//the minimum value
            }
        }

        #endregion
    }
}
