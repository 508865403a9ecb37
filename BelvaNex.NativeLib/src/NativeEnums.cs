/*
 * Typed Win32 constants for messages, system commands, window-long indexes, show commands, class
 * styles, SetWindowPos flags and raster operations, each holding only the members this program
 * uses.
 */
using System;

namespace BelvaNex.NativeLib.Structures
{
    public enum WindowMessage
        : Int32
    {
        WM_ACTIVATE = 0x0006,
        WM_SETFOCUS = 0x0007,
        WM_MOVE = 0x0003,
        WM_SIZE = 0x0005,
        WM_GETTEXT = 0x000D,
        WM_PAINT = 0x000F,
        WM_CLOSE = 0x0010,
        WM_GETMINMAXINFO = 0x0024,
        WM_WINDOWPOSCHANGING = 0x0046,
        WM_SYSCOMMAND = 0x0112,
        WM_MENUCHAR = 0x0120,
        WM_CHILDACTIVATE = 0x0022,
        WM_MDIACTIVATE = 0x0222
    }

    public enum SystemCommand
        : Int32
    {
        SC_SIZE = 0xF000,
        SC_MINIMIZE = 0xF020,
        SC_MAXIMIZE = 0xF030
    }

    public enum GetWindowLongIndex
        : Int32
    {
        /// <summary>
        /// A negative offset that selects the window style, passed unchanged as the index to
        /// GetWindowLong or GetWindowLongPtr.
        /// </summary>
        GWL_STYLE = -16
    }

    public enum ShowWindowCommand
        : Int32
    {
        Hide = 0,
        Show = 5
    }

    [Flags]
    public enum ClassStyles
        : Int32
    {
        CS_DBLCLKS = 0x0008
    }

    [Flags]
    public enum WindowSizeAndPositions
        : UInt32
    {
        SWP_SHOWWINDOW = 0x0040
    }

    public enum TernaryRasterOperations
        : UInt32
    {
        /// <summary>
        /// Copies source pixels to the destination unchanged; BitBlt takes it as its rop argument.
        /// </summary>
        SRCCOPY = 0x00CC0020
    }
}
