using System;
using BelvaNex.NativeLib;
using NLog;
using SmartOrders.UI.Interfaces;
using System.Diagnostics;
using System.Threading;

namespace SmartOrders
{
    /// <summary>
    /// Locates terminal windows, retrying because they may not exist yet while the terminal starts.
    /// </summary>
    internal class WindowFinder : IWindowFinder
    {
        private readonly Logger log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Tries up to five times with a one-second pause after each miss, so it waits at most
        /// about five seconds. Returns the last value read, which can be zero or a handle that is
        /// no longer a valid window.
        /// </summary>
        public IntPtr GetMainWindowHandle()
        {
            IntPtr hWnd = IntPtr.Zero;

            for (var i = 0; i < 5; i++)
            {
                hWnd = Process.GetCurrentProcess().MainWindowHandle;
                if (hWnd != IntPtr.Zero && User32.IsWindow(hWnd) == false)
                {
                    log.Debug("Main window handle {0:X} doesn`t identify an existing window.", hWnd.ToInt64());
                }

                if (hWnd != IntPtr.Zero && User32.IsWindow(hWnd) == true)
                {
                    break;
                }

                Thread.Sleep(1000);
            }

            return hWnd;
        }

        /// <summary>
        /// Looks for the MDI client child of the main window, using the same five tries and the
        /// same return rules as GetMainWindowHandle.
        /// </summary>
        public IntPtr GetContainerHandle(IntPtr mainWindowHandle)
        {
            var containerHandle = IntPtr.Zero;
            for (var i = 0; i < 5; i++)
            {
                containerHandle = User32.FindWindowEx(mainWindowHandle, IntPtr.Zero, "MDIClient", null);
                if (containerHandle != IntPtr.Zero && User32.IsWindow(containerHandle) == false)
                {
                    log.Debug("MDI handle {0:X} doesn`t identify an existing window.", containerHandle.ToInt64());
                }

                if (containerHandle != IntPtr.Zero && User32.IsWindow(containerHandle) == true)
                {
                    break;
                }

                Thread.Sleep(1000);
            }

            return containerHandle;
        }
    }
}
