/*
 * Collects user32 imports for parenting, geometry, visibility, device contexts, thread input and
 * MDI child creation, plus two helpers. GetWindowLongPtr and SetWindowLongPtr choose the
 * pointer-sized or the 32-bit entry point from IntPtr.Size. WindowProc rewrites the MINMAXINFO
 * that lParam points to, using monitor data from the private MonitorFromWindow and GetMonitorInfo
 * imports.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using BelvaNex.NativeLib.Structures;

namespace BelvaNex.NativeLib
{
    /// <summary>
    /// user32.dll calls used by the window hosts, the panels and the dialogs.
    /// </summary>
    public static class User32
    {
        [DllImport("user32.dll")]
        public static extern bool EnableWindow(IntPtr hWnd, bool enable);

        [DllImport("user32.dll")]
        public static extern bool IsWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern IntPtr GetParent(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern IntPtr SetParent(IntPtr hWndChild, IntPtr hWndNewParent);

        /// <summary>
        /// The client rectangle is in client coordinates, so Left and Top are zero; the window
        /// rectangle is in screen coordinates.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool GetClientRect(IntPtr hWnd, ref RECT rect);

        [DllImport("user32.dll")]
        public static extern bool GetWindowRect(IntPtr hWnd, ref RECT rect);

        /// <summary>
        /// GetCursorPos yields screen coordinates; ScreenToClient converts them in place to hWnd's
        /// client area.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool GetCursorPos(out POINT point);

        [DllImport("user32.dll")]
        public static extern bool ScreenToClient(IntPtr hWnd, ref POINT point);

        [DllImport("user32.dll")]
        public static extern bool MoveWindow(IntPtr hWnd, int x, int y, int width, int height, bool repaint);

        [DllImport("user32.dll")]
        public static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy, WindowSizeAndPositions flags);

        [DllImport("user32.dll")]
        public static extern bool ShowWindow(IntPtr hWnd, ShowWindowCommand command);

        [DllImport("user32.dll")]
        public static extern bool BringWindowToTop(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern bool DestroyWindow(IntPtr hWnd);

        /// <summary>
        /// Each DC obtained from GetDC must be handed back with ReleaseDC for the same window.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern IntPtr GetDC(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);

        /// <summary>
        /// Returns the id of the thread that created the window and writes the owning process id
        /// through processId.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern int GetWindowThreadProcessId(IntPtr hWnd, ref int processId);

        /// <summary>
        /// Joins the input state of two threads; call it again with attach false to detach them.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool AttachThreadInput(int idAttach, int idAttachTo, bool attach);

        /// <summary>
        /// Writes at most maxCount characters, terminator included, into className and returns the
        /// copied length, or zero on failure.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern int GetClassName(IntPtr hWnd, StringBuilder className, int maxCount);

        /// <summary>
        /// Searches the children of hWndParent that follow hWndChildAfter; a null class or name
        /// matches any window.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr FindWindowEx(IntPtr hWndParent, IntPtr hWndChildAfter, string className, string windowName);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr CreateMDIWindowW(string className, string windowName, int style, int x, int y, int width, int height, IntPtr hWndParent, IntPtr hInstance, IntPtr lParam);

        /// <summary>
        /// GetWindowLongPtr and SetWindowLongPtr exist only in 64-bit user32; a 32-bit process
        /// uses GetWindowLong and SetWindowLong.
        /// </summary>
        public static IntPtr GetWindowLongPtr(IntPtr hWnd, GetWindowLongIndex index)
        {
            // A size of 8 means a 64-bit process; the 32-bit result is widened to IntPtr.
            return IntPtr.Size == 8 ? GetWindowLongPtr64(hWnd, index) : new IntPtr(GetWindowLong32(hWnd, index));
        }

        public static IntPtr SetWindowLongPtr(IntPtr hWnd, GetWindowLongIndex index, IntPtr value)
        {
            // In a 32-bit process IntPtr is four bytes, so ToInt32 does not overflow there.
            return IntPtr.Size == 8 ? SetWindowLongPtr64(hWnd, index, value) : new IntPtr(SetWindowLong32(hWnd, index, value.ToInt32()));
        }

        /// <summary>
        /// Hook for borderless windows: on WM_GETMINMAXINFO a maximized window is fitted to the
        /// work area of its monitor, so it does not cover the task bar.
        /// </summary>
        public static IntPtr WindowProc(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // Any other message leaves handled as it was passed in.
            if (msg == (int)WindowMessage.WM_GETMINMAXINFO)
            {
                // Yields the monitor closest to the window, even when the window is off-screen.
                IntPtr monitor = MonitorFromWindow(hWnd, MONITOR_DEFAULTTONEAREST);
                // GetMonitorInfo requires Size to be set to the struct's byte size before the
                // call.
                MonitorInfo info = new MonitorInfo { Size = Marshal.SizeOf(typeof(MonitorInfo)) };
                if (monitor != IntPtr.Zero && GetMonitorInfo(monitor, ref info))
                {
                    // Copies the caller's struct out, changes two fields and writes it back, so
                    // every other field keeps the value Windows filled in.
                    MinMaxInfo minMaxInfo = (MinMaxInfo)Marshal.PtrToStructure(lParam, typeof(MinMaxInfo));
                    // Relative to the monitor's top-left corner: a monitor at 1920,0 with a
                    // 40-pixel task bar on top gives 0,40.
                    minMaxInfo.MaxPosition = new POINT(info.WorkArea.Left - info.Monitor.Left, info.WorkArea.Top - info.Monitor.Top);
                    // Work-area extent: a 1920x1080 monitor with a 40-pixel bottom task bar gives
                    // 1920x1040.
                    minMaxInfo.MaxSize = new POINT(info.WorkArea.Right - info.WorkArea.Left, info.WorkArea.Bottom - info.WorkArea.Top);
                    // fDeleteOld is false because the struct holds no references to free.
                    Marshal.StructureToPtr(minMaxInfo, lParam, false);
                    handled = true;
                }
            }
            return IntPtr.Zero;
        }

        private const int MONITOR_DEFAULTTONEAREST = 2;

        [StructLayout(LayoutKind.Sequential)]
        private struct MonitorInfo
        {
            /// <summary>
            /// cbSize; both rectangles below are in virtual-screen coordinates.
            /// </summary>
            public int Size;
            public RECT Monitor;
            public RECT WorkArea;
            /// <summary>
            /// Has the MONITORINFOF_PRIMARY bit set for the primary monitor.
            /// </summary>
            public int Flags;
        }

        [DllImport("user32.dll")]
        private static extern IntPtr MonitorFromWindow(IntPtr hWnd, int flags);

        [DllImport("user32.dll")]
        private static extern bool GetMonitorInfo(IntPtr monitor, ref MonitorInfo info);

        /// <summary>
        /// EntryPoint binds these private names to the real exports, so only the public wrappers
        /// choose between them by bitness.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "GetWindowLongPtr")]
        private static extern IntPtr GetWindowLongPtr64(IntPtr hWnd, GetWindowLongIndex index);

        [DllImport("user32.dll", EntryPoint = "GetWindowLong")]
        private static extern int GetWindowLong32(IntPtr hWnd, GetWindowLongIndex index);

        [DllImport("user32.dll", EntryPoint = "SetWindowLongPtr")]
        private static extern IntPtr SetWindowLongPtr64(IntPtr hWnd, GetWindowLongIndex index, IntPtr value);

        [DllImport("user32.dll", EntryPoint = "SetWindowLong")]
        private static extern int SetWindowLong32(IntPtr hWnd, GetWindowLongIndex index, int value);
    }
}
