/*
 * Locates a main window handle and, from it, a container handle.
 */
using System;

namespace SmartOrders.UI.Interfaces
{
    public interface IWindowFinder
    {
        IntPtr GetMainWindowHandle();
        IntPtr GetContainerHandle(IntPtr mainWindow);
    }
}
