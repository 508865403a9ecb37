/*
 * Contracts for closeable windows that raise move, resize and bring-to-front requests, plus a
 * delegate that adjusts a MinMaxInfo by reference.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using System.Runtime.InteropServices.ComTypes;
using BelvaNex.NativeLib.Structures;

namespace SmartOrders.Windows
{
    public interface ICloseable
    {
        void Close();
    }
    
    public interface ICustomWindow : ICloseable
    {
        event Action<Vector> WindowMoveRequest;
        event Action<Size> WindowResizeRequest;
        event Action MoveToFrontRequest;
    }

    public delegate void MinMaxInfoHandler(ref MinMaxInfo minMaxInfo);
}
