/*
 * Hosts a WPF control as a borderless child window placed directly on a chart window. All moves
 * funnel into MoveTo(int, int), which records the new position and moves the native window;
 * relative moves add their offset to the recorded position. When the control implements
 * ICustomWindow, its move and bring-to-front requests are handled from construction until Close
 * detaches them.
 */
using BelvaNex.NativeLib;
using System;
using System.Windows;
using System.Windows.Controls;

namespace SmartOrders.Windows
{
    public class PinnedWpfWindowHost : WpfWindowHost
    {
        static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

        public IntPtr ParentHandle { get; private set; }

        public PinnedWpfWindowHost(int x, int y, string parentInstrument, IntPtr parentHandle, Control wpfControl)
            : base(x, y, parentInstrument, parentHandle, wpfControl)
        {
            ParentHandle = parentHandle;

            SubscribeToEvents();
        }

        public bool MoveTo(Point newPosition)
        {
            return MoveTo((int)newPosition.X, (int)newPosition.Y);
        }

        public bool MoveTo(int x, int y)
        {
            // The position is recorded before the native call, so PositionX and PositionY change
            // even when MoveWindow returns false.
            PositionX = x;
            PositionY = y;

            // A width and height of 0 are passed as given; the result is MoveWindow's success
            // flag.
            return User32.MoveWindow(this.wpfHandle.Handle, x, y, 0, 0, true);
        }

        public bool MoveBy(Vector offset)
        {
            // Offsets apply to the recorded position: at (10, 20), an offset of (5, -5) moves the
            // window to (15, 15); MoveTo truncates the point to int.
            var newPosition = this.Position + offset;

            return MoveTo(newPosition);
        }

        public bool MoveBy(int x, int y)
        {
            var newPosition = this.Position + new Vector(x, y);

            return MoveTo(newPosition);
        }

        public bool MoveToFront()
        {
            // Raises the hosted window above its siblings on the chart and returns the API's
            // success flag.
            return User32.BringWindowToTop(this.wpfHandle.Handle);
        }

        void ControlMoveToFrontRequest()
        {
            MoveToFront();
        }

        void ControlMoveRequest(Vector offset)
        {
            // Same as MoveBy, except that the result of the move is discarded because an event
            // handler has nowhere to return it.
            var newPosition = this.Position + offset;

            MoveTo(newPosition);
        }

        public override void Close()
        {
            // Detaches the control's request handlers after the base class closes the control and
            // queues its disposal.
            base.Close();

            UnsubscribeFromEvents();
        }

        void SubscribeToEvents()
        {
            var customWindow = HostedControl as ICustomWindow;
            if (customWindow != null)
            {
                customWindow.MoveToFrontRequest += ControlMoveToFrontRequest;
                customWindow.WindowMoveRequest += ControlMoveRequest;
            }
        }

        void UnsubscribeFromEvents()
        {
            var customWindow = HostedControl as ICustomWindow;
            if (customWindow != null)
            {
                customWindow.MoveToFrontRequest -= ControlMoveToFrontRequest;
                customWindow.WindowMoveRequest -= ControlMoveRequest;
            }
        }
    }
}
