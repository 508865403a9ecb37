/*
 * A Win32 RECT holding four edges rather than a size; ToRectangle turns it into a position plus a
 * size.
 */
using System.Runtime.InteropServices;
using BelvaNex.Forex;

namespace BelvaNex.NativeLib.Structures
{
    [StructLayout(LayoutKind.Sequential)]
    public struct RECT
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;

        public static Rectangle ToRectangle(RECT rect)
        {
            // The size comes from edge differences, e.g. Left 10 and Right 110 give Width 100.
            return new Rectangle { X = rect.Left, Y = rect.Top, Width = rect.Right - rect.Left, Height = rect.Bottom - rect.Top };
        }
    }
}
