/*
 * Callback shape for window messages: handle, message, two parameters, IntPtr result.
 */
using System;

namespace BelvaNex.NativeLib.Structures
{
    public delegate IntPtr WndProc
        (IntPtr hWnd, Int32 msg, IntPtr wParam, IntPtr lParam);
}
