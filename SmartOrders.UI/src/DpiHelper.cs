/*
 * Converts sizes from device-independent units to device pixels using the scale factors of a WPF
 * PresentationSource. One static source is cached for the whole process. UpdateFromControl sets it
 * from a control if none is cached yet; otherwise the Scale methods fall back to the first entry
 * of PresentationSource.CurrentSources on first use. The int and double overloads follow the same
 * pattern, and the single-axis helpers scale a dummy zero on the other axis. Until a source with a
 * composition target is available, values come back unscaled.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using NLog;

namespace SmartOrders.UI
{
    /// <summary>
    /// THE NECESSARY CLASS WHICH IS USED FOR
    /// LAYOUT HELPING WHEN RESOLUTION CHANGED
    /// TO THE BIGGER OR SMALLER
    /// </summary>
    public class DpiHelper
    {
        /// <summary>
        /// Shared by all calls and marked volatile so that a source set on one thread is seen by
        /// others. Once it is set, UpdateFromControl does not replace it.
        /// </summary>
        private static volatile PresentationSource source = null;

        private static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

        public static int ScaleX(int x)
        {
            ScaleX(ref x);
            return x;
        }

        public static int ScaleY(int y)
        {
            ScaleY(ref y);
            return y;
        }

        public static void ScaleX(ref int x)
        {
            int _y = 0;
            Scale(ref x, ref _y);
        }

        public static void ScaleY(ref int y)
        {
            int _x = 0;
            Scale(ref _x, ref y);
        }

        public static void Scale(ref int x, ref int y)
        {
            if (source != null && source.CompositionTarget != null)
            {
                // M11 and M22 are the horizontal and vertical device scale factors; at 1.5, x = 10
                // becomes 15. Math.Round rounds midpoints to even, so 10 at 1.25 gives 12.
                x = (int)Math.Round(x * source.CompositionTarget.TransformToDevice.M11);
                y = (int)Math.Round(y * source.CompositionTarget.TransformToDevice.M22);
            }
            else
            {
                var screens = PresentationSource.CurrentSources.Cast<PresentationSource>().ToArray();
                if (screens == null || screens.Length == 0)
                    return;
                // The first current source is cached even if it has no composition target, in
                // which case the next call looks again. The recursive call runs only when a target
                // exists, so the recursion goes at most one level deep.
                source = screens[0];
                if (source != null && source.CompositionTarget != null)
                {
                    Scale(ref x, ref y);
                }
            }
        }

        public static double ScaleX(double x)
        {
            ScaleX(ref x);
            return x;
        }

        public static double ScaleY(double y)
        {
            ScaleY(ref y);
            return y;
        }

        public static void ScaleX(ref double x)
        {
            double _y = 0;
            Scale(ref x, ref _y);
        }

        public static void ScaleY(ref double y)
        {
            double _x = 0;
            Scale(ref _x, ref y);
        }

        public static void Scale(ref double x, ref double y)
        {
            if (source != null && source.CompositionTarget != null)
            {
                // Unlike the int overload, these results are not rounded.
                x = x * source.CompositionTarget.TransformToDevice.M11;
                y = y * source.CompositionTarget.TransformToDevice.M22;
            }
            else
            {
                var screens = PresentationSource.CurrentSources.Cast<PresentationSource>().ToArray();
                if (screens.Length == 0)
                    return;
                source = screens[0];
                if (source != null && source.CompositionTarget != null)
                {
                    Scale(ref x, ref y);
                }
            }
        }

        /// <summary>
        /// Caches the presentation source of the given control. It returns early, logging the
        /// reason, if a source is already cached, if the control has no presentation source, or if
        /// that source has no composition target. Any exception leaves the cached source unchanged.
        /// </summary>
        public static void UpdateFromControl(UserControl userControl)
        {
            try
            {
                if (source != null)
                {
                    log.Debug("Update from control - source already set");
                    return;
                }
                PresentationSource temp = PresentationSource.FromVisual(userControl);
                if (temp == null)
                {
                    log.Debug("Update from control - source is null");
                    return;
                }
                if (temp.CompositionTarget == null)
                {
                    log.Debug("Update from control - composition target is null");
                    return;
                }
                source = temp;
                log.Debug("Updated source from control ({0} x {1})", source.CompositionTarget.TransformToDevice.M11, source.CompositionTarget.TransformToDevice.M22);
            }
            catch (Exception)
            {
            }
        }
    }
}
