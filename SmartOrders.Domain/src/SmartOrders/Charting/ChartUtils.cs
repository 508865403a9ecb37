using NLog;
using System;
using System.Windows;
using SmartOrders.Orders;
using SmartOrders.UI;

namespace SmartOrders.Charting
{
    /// <summary>
    /// Static helpers that map between prices and pixel rows of the main chart rectangle, with
    /// higher prices giving smaller y values.
    /// </summary>
    public class ChartUtils
    {
        // Constants
        public const int XPixelOffset = 218; // this is the offset for the price lines relative to the chart -- will need to change on zoom!
        public const int XAxisBegin = 3;
        private const int offsetToCenter = -7; // a custom value found to center the labels. seems to work with the current lines drawing method strangely.
        private static readonly NLog.Logger log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Both overloads return 0 when the chart has no main chart, so callers cannot tell that
        /// case apart from the top edge.
        /// </summary>
        public static double GetPixelOffset(ChartUIInfo info, decimal price)
        {
            return GetPixelOffset(info, (double)price);
        }
        /// <summary>
        /// Example: Top 0, Bottom 100, range 1.0 to 2.0, price 1.75 gives 0 + 100 * (1 - 0.75) =
        /// 25, then plus 1 because it is above the middle, minus 7, floored to 19. A zero price
        /// range divides by zero.
        /// </summary>
        public static double GetPixelOffset(ChartUIInfo info, double price)
        {
            if (!CheckHasMainChart(info)) return 0;
            var top = info.MainChartRectangle.Top;
            var bottom = info.MainChartRectangle.Bottom;
            
	    // normal point to pixel offset
            var ret = top + (bottom - top) * (1 - (price - (double)info.PriceMin) / (double)(info.PriceMax - info.PriceMin));
            
	    // correct the offset depending on position in relation to the middle -- start
            var middle = (double)((info.PriceMax + info.PriceMin) / 2);
            // Prices above the middle get one extra pixel, so a price on one side of the midpoint
            // does not land on the same row as one just across it.
            var correction = 0.0;
            if (price > middle)
                correction = 1;
	    // end
            return Math.Floor(ret + offsetToCenter + correction);
        }

        // gets the middle of the line (bottom line, to be precise)
        public static int CenterLine(int position)
        {
            // Undoes the label centring shift: a position of 19 becomes 26.
            return position - offsetToCenter;
        }

        /// <summary>
        /// Roughly the inverse of GetPixelOffset. It measures from the bottom, applies the same
        /// centring shift and rounds up, so a round trip can be off by a pixel. A chart of zero
        /// height divides by zero.
        /// </summary>
        public static double GetPriceFromOffset(ChartUIInfo info, double offset)
        {
            if (!CheckHasMainChart(info)) return 0;
            var top = info.MainChartRectangle.Top;
            var bottom = info.MainChartRectangle.Bottom;
            double maxPrice = (double)info.PriceMax;
            double minPrice = (double)info.PriceMin;
            // Example: Bottom 100, Top 0, range 1.0 to 2.0, offset 19 gives ceil(100 - 19 - 7) =
            // 74, so 1.0 + 1.0 * 74 / 100 = 1.74.
            return (maxPrice - minPrice) * Math.Ceiling(bottom - offset + offsetToCenter) / (bottom - top) + minPrice;
        }
        /// <summary>
        /// The price covered by one pixel row, for example a range of 1.0 over 100 pixels gives
        /// 0.01 per pixel. It returns 0 when there is no main chart.
        /// </summary>
        public static double GetPriceDeltaPerPixel(ChartUIInfo info)
        {
            if (!CheckHasMainChart(info)) return 0;
            var top = info.MainChartRectangle.Top;
            var bottom = info.MainChartRectangle.Bottom;
            return (double)(info.PriceMax - info.PriceMin) / (bottom - top);
        }
        public static Point GetPixelPosition(ChartUIInfo info, decimal price)
        {
            return GetPixelPosition(info, (double)price);
        }
        /// <summary>
        /// X is the fixed line offset scaled for DPI, and Y follows the price mapping above.
        /// </summary>
        public static Point GetPixelPosition(ChartUIInfo info, double price)
        {
            // Get the right x offset relative to the chart x offset
            var x = DpiHelper.ScaleX(XPixelOffset);
            var y = GetPixelOffset(info, price);
            return new Point(x, y);
        }
        /// <summary>
        /// A row counts as visible only when it lies strictly below the top edge and, after adding
        /// 14 pixels (twice the centring shift), still stays above the bottom edge.
        /// </summary>
        public static bool IsVisible(ChartUIInfo info, int pixelOffset)
        {
            if (!CheckHasMainChart(info))
                return false;

            var win = info.MainChartRectangle;
            if (pixelOffset <= win.Top || pixelOffset - offsetToCenter * 2 >= win.Bottom)
            {
                return false;
            }

            return true;
        }
        public static Visibility GetVisibility(ChartUIInfo info, int pixelOffset)
        {
            return IsVisible(info, pixelOffset) ? Visibility.Visible : Visibility.Collapsed;
        }
        public static Visibility GetVisibility(ChartUIInfo info, double pixelOffset)
        {
            // The double is truncated toward zero, so 19.9 is checked as 19.
            return IsVisible(info, (int)pixelOffset) ? Visibility.Visible : Visibility.Collapsed;
        }
        private static bool CheckHasMainChart(ChartUIInfo info)
        {
            if (!info.HasMainChart)
            {
                return false;
            }

            return true;
        }

    }
}
