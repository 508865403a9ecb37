using System;
using System.Runtime.InteropServices;
using BelvaNex.NativeLib.Structures;

namespace BelvaNex.NativeLib
{
    public static class Gdi32
    {
        [DllImport("gdi32.dll")]
        public static extern bool BitBlt(IntPtr hdcDest, int xDest, int yDest, int width, int height, IntPtr hdcSrc, int xSrc, int ySrc, TernaryRasterOperations rop);

        /// <summary>
        /// Returns nonzero when some part of the rectangle lies inside the DC's clipping region.
        /// </summary>
        [DllImport("gdi32.dll")]
        public static extern int RectVisible(IntPtr hdc, ref RECT rect);
    }
}
