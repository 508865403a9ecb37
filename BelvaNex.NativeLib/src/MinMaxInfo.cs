/*
 * The sequential layout mirrors the native struct field for field, so User32.WindowProc can copy
 * it in and out through lParam.
 */
using System.Runtime.InteropServices;

namespace BelvaNex.NativeLib.Structures
{
    /// <summary>
    /// MINMAXINFO, as sent with WM_GETMINMAXINFO.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct MinMaxInfo
    {
        public POINT Reserved;
        public POINT MaxSize;
        public POINT MaxPosition;
        public POINT MinTrackSize;
        public POINT MaxTrackSize;
    }
}
