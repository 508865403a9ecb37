/*
 * Finds the vertical extent of chart panes in a window by sampling single pixel columns of its
 * client area. RefreshChart copies one column near the left edge and one 40 pixels from the right
 * into a cached bitmap. It then scans each column top to bottom for runs that differ from the top
 * pixel's color, recording each run as a band together with the colors met. Five strategies are
 * tried in a fixed order, each accepting one side's bands when its color counts fit, its first
 * band is tall enough and, for the partial strategies, a clip test on the device context passes.
 * ImageAnalysisData carries bands and color sets between these steps.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Windows;
using BelvaNex.Forex;
using BelvaNex.NativeLib;
using BelvaNex.NativeLib.Structures;
using NLog;
using Rectangle = BelvaNex.Forex.Rectangle;

namespace SmartOrders.Domain.Tools
{
	internal class ChartImageAnalyzer : IDisposable
	{
		/// <summary>
		/// Rows this close to the bottom are never scanned, so a band still open there is not
		/// recorded.
		/// </summary>
		private const int bottomBoundary = 16;
		private readonly BitmapCache bitmapCache = new BitmapCache();
		private static readonly NLog.Logger log = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Skips image analysis and returns one rectangle at (2, 2) spanning the client width and
		/// all but 20 rows; a 300-row client gives height 280, and a 15-row one is clamped to 0.
		/// </summary>
		public IEnumerable<Rect> RefreshChartForSingleWindow(IntPtr chartHandle)
		{
			RECT clientRect = default;
			User32.GetClientRect(chartHandle, ref clientRect);
			Rectangle clientArea = RECT.ToRectangle(clientRect);
			return new[] { new Rect(2, 2, Math.Max(0, clientArea.Width), Math.Max(0, clientArea.Height - 20)) };
		}

		public List<Rect> RefreshChart(IntPtr chartHandle)
		{
			RECT clientRect = default;
			User32.GetClientRect(chartHandle, ref clientRect);
			
			Rectangle clientArea = RECT.ToRectangle(clientRect);
			IntPtr windowDc = User32.GetDC(chartHandle);
			// Clip tests run on the same device context before any column is copied.
			bool isLeftClipsVisible = IsLeftClipVisible(windowDc, clientRect);
			bool isRightClipsVisible = IsRightClipVisible(windowDc, clientRect);

			// Left sample at x = 2, right sample at x = width − 40; each column is analyzed right
			// after it is copied.
			var image = FillColumnToImage(chartHandle, windowDc, clientArea, 2);
			var leftResult = Analyze(image, new Rect(clientRect.Left, clientRect.Top, clientRect.Right - clientRect.Left, clientRect.Bottom - clientRect.Top));
			image = FillColumnToImage(chartHandle, windowDc, clientArea, clientArea.Width - 40);
			var rightResult = Analyze(image, new Rect(clientRect.Left, clientRect.Top, clientRect.Right - clientRect.Left, clientRect.Bottom - clientRect.Top));
			User32.ReleaseDC(chartHandle, windowDc);
			ImageAnalysisData result = null;

			// The first non-null strategy wins; if none matches, RefreshChart returns null rather
			// than an empty list.
			result = TryMatchBothSides(leftResult, rightResult) ??
				TryMatchRightSide(rightResult, clientArea.Height) ??
				TryMatchLeftSide(leftResult, clientArea.Height) ??
				TryMatchLeftPartSide(leftResult, clientArea.Height, isLeftClipsVisible) ??
				TryMatchRightPartSide(rightResult, clientArea.Height, isRightClipsVisible);

			return result?.ChartBoundaries;
		}

		private ImageAnalysisData TryMatchRightPartSide(ImageAnalysisData rightResult, int clientHeight, bool rightClipVisible)
		{
			// Last resort: the right column's first band showed 2 or 3 colors and the right clip
			// strip is visible.
			if ((rightResult.FirstPassColorCount == 2 || rightResult.FirstPassColorCount == 3) && rightClipVisible)
			{
				var firstBoundary = rightResult.ChartBoundaries.FirstOrDefault();
				bool isOtherChart = false;
				// With clientHeight 500, a first band of 40 rows gives 400 < 500 and is rejected,
				// while 60 rows gives 600 and passes. An empty band list yields a default Rect of
				// height 0, which fails for any positive height.
				isOtherChart = firstBoundary.Height * 10 < clientHeight;
				if (isOtherChart)
				{
					return null;
				}
				return rightResult;
			}
			return null;
		}

		private ImageAnalysisData TryMatchLeftPartSide(ImageAnalysisData leftResult, int clientHeight, bool leftClipVisible)
		{
			// Like the right-side partial match, but needs exactly 2 colors up to the end of the
			// first band and a visible left clip strip.
			if (leftResult.FirstPassColorCount == 2 && leftClipVisible)
			{
				var firstBoundary = leftResult.ChartBoundaries.FirstOrDefault();
				bool isOtherChart = false;
				isOtherChart = firstBoundary.Height * 10 < clientHeight;
				if (isOtherChart)
				{
					return null;
				}
				return leftResult;
			}
			return null;
		}

		private ImageAnalysisData TryMatchLeftSide(ImageAnalysisData leftResult, int clientHeight)
		{
			// Needs exactly two colors over the whole scan of the left column, then applies the
			// same one-tenth height test.
			if (leftResult.TotalColorsSet.Count == 2)
			{
				var firstBoundary = leftResult.ChartBoundaries.FirstOrDefault();
				bool isOtherChart = false;
				isOtherChart = firstBoundary.Height * 10 < clientHeight;
				if (isOtherChart)
				{
					return null;
				}
				return leftResult;
			}
			return null;
		}

		private ImageAnalysisData TryMatchRightSide(ImageAnalysisData rightResult, int clientHeight)
		{
			// The right column may show a third color and still match.
			if (rightResult.TotalColorsSet.Count >= 2 && rightResult.TotalColorsSet.Count <= 3)
			{
				var firstBoundary = rightResult.ChartBoundaries.FirstOrDefault();
				bool isOtherChart = false; 
				isOtherChart = firstBoundary.Height * 10 < clientHeight;
				if (isOtherChart)
				{
					return null;
				}
				return rightResult;
			}
			return null;
		}

		private ImageAnalysisData TryMatchBothSides(ImageAnalysisData leftResult, ImageAnalysisData rightResult)
		{
			// The left column must show two colors and the right two or three, and their first
			// bands must have equal height; the left result is returned.
			if (leftResult.TotalColorCount == 2 && (rightResult.TotalColorCount == 2 || rightResult.TotalColorCount == 3))
			{
				var leftFirstBoundary = leftResult.ChartBoundaries.FirstOrDefault();
				var rightFirstBoundary = rightResult.ChartBoundaries.FirstOrDefault();
				bool isOtherChart = false;
				isOtherChart = leftFirstBoundary.Height != rightFirstBoundary.Height;
				if (isOtherChart)
				{
					return null;
				}
				return leftResult;
			}
			return null;
		}

		private Bitmap FillColumnToImage(IntPtr chartHandle, IntPtr windowDC, Rectangle rectangle, int hOffset)
		{
			// A null bitmap from the cache is passed on, and Analyze then returns empty sets, so
			// no strategy matches and RefreshChart yields null.
			Bitmap image = bitmapCache.TryGetBitmap(chartHandle, rectangle.Height);
			if (image == null) return image;
			Graphics imageGraphics = Graphics.FromImage(image);

			IntPtr imageHdc = imageGraphics.GetHdc();
			// Copies a 1-pixel-wide, full-height column at x = hOffset of the window into column 0
			// of the bitmap.
			Gdi32.BitBlt(imageHdc, 0, 0, 1, rectangle.Height, windowDC, hOffset, 0, TernaryRasterOperations.SRCCOPY);
			imageGraphics.ReleaseHdc();
			imageGraphics.Dispose();
			return image;
		}

		public void Dispose()
		{
			bitmapCache.Dispose();
		}

		private ImageAnalysisData Analyze(Bitmap image, Rect clientArea)
		{
			HashSet<int> firstPassColorsSet = new HashSet<int>();
			HashSet<int> totalColorsSet = new HashSet<int>();
			if (image == null) return new ImageAnalysisData(totalColorsSet, firstPassColorsSet, new List<Rect>());

			BitmapData bitmapData = image.LockBits(new System.Drawing.Rectangle(0, 0, image.Width, image.Height), ImageLockMode.ReadOnly, image.PixelFormat);
			// The top pixel's color is the background that separates bands.
			int firstColor = GetColorAt(bitmapData, 0);
			// Keeps the low 24 bits, so the alpha byte plays no part in comparisons or in the
			// color sets.
			const int mask = 0xffffff;
			int start = 0;
			int end = 0;

			List<Rect> chartBoundaries = new List<Rect>();
			// Alternates between finding the first non-background row (band start) and the next
			// background row (band end). For example, background at rows 0–49, another color at
			// 50–52 and background from 53 on gives one band Rect(2, 50, width − 41, 3) and two
			// colors.
			while (true)
			{
				start = FindFirstNotMatching(bitmapData, totalColorsSet, end, mask, firstColor);
				if (start == -1)
				{
					break;
				}

				end = FindFirstMatching(bitmapData, totalColorsSet, start, mask, firstColor);
				if (end == -1)
				{
					break;
				}
				if (chartBoundaries.Count == 0)
				{
					// A snapshot of the colors met up to the end of the first band; later bands
					// only add to totalColorsSet.
					firstPassColorsSet = new HashSet<int>(totalColorsSet);
				}
				chartBoundaries.Add(new Rect(2, start, clientArea.Width - 41, end - start));
			}
			image.UnlockBits(bitmapData);
			return new ImageAnalysisData(totalColorsSet, firstPassColorsSet, chartBoundaries);
		}

		unsafe private int GetColorAt(BitmapData data, int y)
		{
			// Reads the first four bytes of row y as one pixel, which relies on a 32-bit pixel
			// format.
			return *((int*)(data.Scan0 + data.Stride * y));
		}

		private int FindFirstNotMatching(BitmapData data, HashSet<int> colorsSet, int startY, int mask, int matchColor)
		{
			return FindFirstPixel(data, colorsSet, startY, mask, matchColor, false);
		}

		private int FindFirstMatching(BitmapData data, HashSet<int> colorsSet, int startY, int mask, int matchColor)
		{
			return FindFirstPixel(data, colorsSet, startY, mask, matchColor, true);
		}

		unsafe private int FindFirstPixel(BitmapData data, HashSet<int> colorsSet, int startY, int mask, int color, bool matching)
		{
			// Every row visited, matching or not, adds its masked color to colorsSet before the
			// comparison.
			for (int i = startY; i < data.Height - bottomBoundary; ++i)
			{
				int currentColor = *((int*)(data.Scan0 + data.Stride * i));
				currentColor &= mask;
				color &= mask;
				colorsSet.Add(currentColor);
				if (currentColor != color && !matching) return i;
				if (currentColor == color && matching) return i;
			}
			return -1;
		}

		private bool IsRightClipVisible(IntPtr hdc, RECT clientRectangle)
		{
			// A 1-pixel-wide strip at the right sample column, up to 3 rows tall, at the top of
			// the client area.
			RECT rectangle = new RECT
			{
				Left = clientRectangle.Right - 40,
				Right = clientRectangle.Right - 39,
				Top = clientRectangle.Top,
				Bottom = Math.Min(clientRectangle.Bottom, clientRectangle.Top + 3)
			};
			return IsClipVisible(hdc, rectangle);
		}

		private bool IsLeftClipVisible(IntPtr hdc, RECT clientRectangle)
		{
			// The same strip at the left sample column x = Left + 2.
			RECT rectangle = new RECT
			{
				Left = clientRectangle.Left + 2,
				Right = clientRectangle.Left + 3,
				Top = clientRectangle.Top,
				Bottom = Math.Min(clientRectangle.Bottom, clientRectangle.Top + 3)
			};
			return IsClipVisible(hdc, rectangle);
		}

		private bool IsClipVisible(IntPtr hdc, RECT rectangle)
		{
			// Counts as visible only when RectVisible returns exactly 1.
			return Gdi32.RectVisible(hdc, ref rectangle) == 1;
		}
	}

	/// <summary>
	/// Result of scanning one column: the bands found, every color met, and the colors met up to
	/// the end of the first band.
	/// </summary>
	public class ImageAnalysisData
	{
		public List<Rect> ChartBoundaries { get; private set; }
		public HashSet<int> TotalColorsSet { get; private set; }
		public HashSet<int> FirstPassColorsSet { get; private set; }

		public int TotalColorCount
		{
			get { return TotalColorsSet.Count; }
		}

		public int FirstPassColorCount
		{
			get { return FirstPassColorsSet.Count; }
		}

		public ImageAnalysisData(HashSet<int> totalColorsSet, HashSet<int> firstPassColorsSet, List<Rect> chartBoundaries)
		{
			ChartBoundaries = chartBoundaries;
			TotalColorsSet = totalColorsSet;
			FirstPassColorsSet = firstPassColorsSet;
		}
	}
}
