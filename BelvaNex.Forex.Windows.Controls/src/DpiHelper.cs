/*
 * Converts sizes from WPF device-independent units into device pixels, using the scale factors of
 * one cached PresentationSource. All calls share that source through a static volatile field.
 * UpdateFromControl fills the field from a control once the control is connected to a visual tree.
 * A Scale call made while the field is still empty falls back to the first entry of
 * PresentationSource.CurrentSources. If no source with a composition target is found, the values
 * come back unchanged.
 */
#pragma warning disable 1591

using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace BelvaNex.Forex.Windows.Controls
{
	/// <summary>
	/// You need to call <see cref="UpdateFromControl"/> at some point to initialize. Typically, this is when the main window is nitialized.
	/// </summary>
	public class DpiHelper
	{
		/// <summary>
		/// Once this holds a source that has a composition target, nothing here replaces it.
		/// </summary>
		private static volatile PresentationSource source;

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
			// The other axis gets a throwaway zero, so one Scale method serves both single-axis
			// overloads.
			var y = 0;
			Scale(ref x, ref y);
		}

		public static void ScaleY(ref int y)
		{
			var x = 0;
			Scale(ref x, ref y);
		}

		public static void Scale(ref int x, ref int y)
		{
			if (source is not null && source.CompositionTarget is not null)
			{
				var transform = source.CompositionTarget.TransformToDevice;

				// M11 and M22 are the horizontal and vertical scales. At 144 DPI both are 1.5, so
				// 10 becomes 15, and 7 gives 10.5, which Math.Round takes to 10 because it rounds
				// to even.
				x = (int)Math.Round(x * transform.M11);
				y = (int)Math.Round(y * transform.M22);
			}
			else
			{
				var sources = PresentationSource.CurrentSources.Cast<PresentationSource>().ToArray();

				if (sources is null || sources.Length == 0)
					return;

				// The first current source is cached even if it has no composition target. The
				// recursive call runs only when it has one, so that call takes the first branch
				// and stops there.
				source = sources[0];

				if (source is not null && source.CompositionTarget is not null)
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
			var y = 0.0;
			Scale(ref x, ref y);
		}

		public static void ScaleY(ref double y)
		{
			var x = 0.0;
			Scale(ref x, ref y);
		}

		public static void Scale(ref double x, ref double y)
		{
			// This overload checks source the same way as the int one, but does not round.
			if (source is not null && source.CompositionTarget is not null)
			{
				// Unlike the int overload, the result keeps its fraction: 7 at a scale of 1.5
				// stays 10.5.
				x *= source.CompositionTarget.TransformToDevice.M11;
				y *= source.CompositionTarget.TransformToDevice.M22;
			}
			else
			{
				var sources = PresentationSource.CurrentSources.Cast<PresentationSource>().ToArray();

				if (sources.Length == 0)
					return;

				source = sources[0];

				if (source is not null && source.CompositionTarget is not null)
				{
					Scale(ref x, ref y);
				}
			}
		}

		public static void UpdateFromControl(UserControl userControl)
		{
			try
			{
				// An already cached source wins, and later calls never replace it.
				if (source is not null)
				{
					return;
				}

				// FromVisual returns null while the control is not in a connected tree, which
				// leaves the field empty for a later call.
				var pSource = PresentationSource.FromVisual(userControl);

				if (pSource is null)
				{
					return;
				}

				if (pSource.CompositionTarget is null)
				{
					return;
				}

				source = pSource;
			}
			catch (Exception)
			{
			}
		}
	}
}
