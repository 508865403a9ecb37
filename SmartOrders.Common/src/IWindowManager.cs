/*
 * Declares management of tool windows tied to MetaTrader chart handles. It creates MDI, pinned and
 * plain windows, docks and undocks charts, and closes windows by handle. UIAction runs a
 * caller-supplied action against the IUI.
 */
using SmartOrders.CommandResults;
using SmartOrders.Config;
using SmartOrders.Orders;
using System;

namespace SmartOrders
{
    public interface IWindowManager : IDisposable
    {
        IntPtr MainWindowHandle { get; }

        /// <summary>
        /// Takes a script flag and reports success as a bool.
        /// </summary>
        bool Initialize(bool isScript);
        void EAStart(int accountNumber, bool isDemo);
        /// <summary>
        /// The position defaults to 0, 0 and the instrument state to null when the caller omits
        /// them.
        /// </summary>
        void CreateMdiWindow(string instrumentName, IntPtr chartHandle, int x = 0, int y = 0, InstrumentState instrumentState = null);
        void CreatePinWindow(string instrumentName, IntPtr chartHandle, InstrumentState instrumentState = null);
        void CreateWindow(string instrumentName, IntPtr chartHandle);
        void UnpinWindow(string instrumentName, IntPtr chartHandle, InstrumentState instrumentState);
        void PinWindow(string instrumentName, IntPtr chartHandle, IntPtr windowHandle, InstrumentState instrumentState);
        IntPtr UndockChart(string instrumentName, IntPtr chartHandle);
        void DockChart(string instrumentName, IntPtr chartHandle, IntPtr parent);
        void ClosePinWindow(IntPtr chartHandle);
        void CloseMdiWindow(IntPtr chartHandle, IntPtr windowHandle);
        void CloseWindowByChartHandle(IntPtr chartHandle);
        /// <summary>
        /// Lets callers reach the UI only through this callback, not through a stored reference.
        /// </summary>
        void UIAction(Action<IUI> action);
    }
}
