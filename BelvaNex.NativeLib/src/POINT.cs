/*
 * A sequential two-int point matching the Win32 POINT layout, used for cursor, client and
 * MINMAXINFO coordinates.
 */
using System.Runtime.InteropServices;

namespace BelvaNex.NativeLib.Structures
{
    [StructLayout(LayoutKind.Sequential)]
    public struct POINT
    {
        public int X;
        public int Y;

        public POINT(int x, int y)
        {
            X = x;
            Y = y;
        }
    }
}
