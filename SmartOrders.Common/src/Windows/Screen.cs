/*
 * Wraps a Windows Forms screen so that its working area comes back as a WPF Rect. Instances are
 * made only by the static lookups by point or by window handle, and Primary is created once, when
 * the type is first used.
 */
using System;
using System.Drawing;
using System.Windows;
using Point = System.Windows.Point;

namespace SmartOrders.Windows
{
    public class Screen
    {
        System.Windows.Forms.Screen screen;

        public Rect WorkingArea
        {
            // Converted on each read from the wrapped screen's working area.
            get { return FromWFRectangle(screen.WorkingArea); }
        }

        public static Screen Primary { get; private set; }

        static Screen()
        {
            Primary = new Screen(System.Windows.Forms.Screen.PrimaryScreen);
        }

        Screen(System.Windows.Forms.Screen screen)
        {
            this.screen = screen;
        }

        System.Windows.Rect FromWFRectangle(Rectangle rect)
        {
            return new Rect(rect.Left, rect.Top, rect.Width, rect.Height);
        }

        public static Screen GetScreenFromPoint(Point point)
        {
            // Math.Round rounds halves to even, so 2.5 gives 2 and 3.5 gives 4 before the monitor
            // lookup.
            int x = (int)Math.Round(point.X);
            int y = (int)Math.Round(point.Y);
            var pt = new System.Drawing.Point(x, y);
            var monitor = System.Windows.Forms.Screen.FromPoint(pt);

            // Each lookup returns a new wrapper, so two results for the same monitor are different
            // objects.
            return new Screen(monitor);
        }

        public static Screen GetScreenFromHandle(IntPtr handle)
        {
            var monitor = System.Windows.Forms.Screen.FromHandle(handle);

            return new Screen(monitor);
        }

        public static Screen GetScreenFromPoint(int x, int y)
        {
            return GetScreenFromPoint(new Point(x, y));
        }

        public static Screen GetScreenFromPoint(double x, double y)
        {
            return GetScreenFromPoint(new Point(x, y));
        }
    }
}
