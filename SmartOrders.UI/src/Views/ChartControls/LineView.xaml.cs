/*
 * Draws the horizontal line for one order on a chart. It is colored long, short or mono to match
 * the chart settings, and sized to the chart window's client width.
 */
using BelvaNex.Forex;
using BelvaNex.NativeLib;
using BelvaNex.NativeLib.Structures;
using NLog;
using SmartOrders.Config;
using SmartOrders.MT4;

namespace SmartOrders.UI.Views.ChartControls
{
    /// <summary>
    /// Interaction logic for LineView.xaml
    /// </summary>
    public partial class LineView
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        private readonly IWindowConfig windowConfig;
        private Meta4Order order;

        private int xPixelOffset;

        public LineView(Meta4Order order, IWindowConfig windowConfig, int xPixelOffset)
        {
            this.InitializeComponent();
            this.order = order;
            this.windowConfig = windowConfig;
            this.xPixelOffset = xPixelOffset;
            ReApplyStyles();
        }

        /// <summary>
        /// In color mode an order that is neither long nor short keeps its current brush.
        /// </summary>
        public void ReApplyStyles()
        {
            if (windowConfig.ChartingSettings.ChartingColor == ChartingColor.Color)
            {
                if (order.Type.IsLong())
                {
                    OrderLine.BorderBrush = TryFindResource("LongPositionColor") as System.Windows.Media.Brush;
                }
                else if (order.Type.IsShort())
                {
                    OrderLine.BorderBrush = TryFindResource("ShortPositionColor") as System.Windows.Media.Brush;
                }
            }
            else
            {
                OrderLine.BorderBrush = TryFindResource("MonoPositionColor") as System.Windows.Media.Brush;
            }
        }

        /// <summary>
        /// The width is the client width minus the horizontal offset and a fixed 43 pixels. For
        /// example, 800 − 100 − 43 gives 657. A zero or negative result is replaced by 0.1 so the
        /// line is never given a non-positive width.
        /// </summary>
        public void SetWidth(nint chartHandle)
        {
            RECT winSize = new RECT();
            User32.GetClientRect(chartHandle, ref winSize);
            Rectangle window = RECT.ToRectangle(winSize);

            double newWidth = window.Width - xPixelOffset - 43;
            OrderLine.Width = newWidth > 0 ? newWidth : 0.1;
        }

        public virtual void ToggleVisibility(System.Windows.Visibility visibility)
        {
            this.Main.Visibility = visibility;
        }
    }
}
