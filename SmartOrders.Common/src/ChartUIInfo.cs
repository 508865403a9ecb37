/*
 * Holds what is known about one chart's layout: instrument, native handle, sub-window rectangles,
 * visible price range and window count. The constructor fills only the name and handle; the rest
 * arrives later through the Update methods, and Refreshed turns true once a non-empty set of
 * rectangles has been received.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace SmartOrders
{
    public class ChartUIInfo
    {
        public bool Refreshed { get; private set; }

        public Rect[] ChartsRectangles { get; private set; }

        public bool HasMainChart
        {
            get { return ChartsRectangles.Length > 0; }
        }

        /// <summary>
        /// The first rectangle is the main chart; with none this throws, so check HasMainChart
        /// first.
        /// </summary>
        public Rect MainChartRectangle
        {
            get { return ChartsRectangles[0]; }
        }

        public string InstrumentName { get; private set; }

        public decimal PriceMin { get; private set; }

        public decimal PriceMax { get; private set; }

        public int WindowCount { get; private set; }

        public IntPtr ChartHandle { get; private set; }

        public ChartUIInfo(string instrumentName, IntPtr chartHandle)
        {
            Refreshed = false;
            ChartsRectangles = new Rect[0];

            InstrumentName = instrumentName;
            ChartHandle = chartHandle;
        }

        public void UpdateChartBoundaries(IEnumerable<Rect> charts)
        {
            // An empty sequence keeps the previous rectangles and Refreshed value. The sequence is
            // enumerated twice, here and by ToArray.
            if (!charts.Any())
                return;

            Refreshed = true;
            ChartsRectangles = charts.ToArray();
        }

        public void UpdatePriceBounds(decimal min, decimal max)
        {
            PriceMin = min;
            PriceMax = max;
        }

        public void UpdateWindowCount(int windowCount)
        {
            WindowCount = windowCount;
        }
    }
}
