/*
 * Hosts a WPF control inside a native MDI child window and drives that window through the events
 * of an AssignedNativeMdiWindow. The HwndSource sits at the child's origin, while PositionX and
 * PositionY follow where the MDI child itself lies in its parent. If the control implements
 * ICustomWindow, its move and resize requests reposition or resize the MDI child through User32,
 * and the remembered size is the maximum the child reports when the system asks for size limits.
 * Close disposes the hosted source and then destroys the native child on a later dispatcher pass.
 */
using BelvaNex.NativeLib;
using System;
using System.Windows;
using System.Windows.Forms;
using Rectangle = BelvaNex.Forex.Rectangle;
using Structures = BelvaNex.NativeLib.Structures;

namespace SmartOrders.Windows
{
    public class MdiWpfWindowHost : WpfWindowHost
    {
        NativeWindow parentWindow;
        /// <summary>
        /// Size the MDI child reports as its maximum size, kept in step with resize requests.
        /// </summary>
        int currentWidth, currentHeight;
        static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

        public MdiWpfWindowHost(int x, int y, string parentInstrument, AssignedNativeMdiWindow parentWindow, System.Windows.Controls.Control wpfControl)
            : base(0, 0, parentInstrument, parentWindow.Handle, wpfControl)
        {
            PositionX = x;
            PositionY = y;

            this.parentWindow = parentWindow;

            parentWindow.PositionChanged += OnWindowPositionChanged;
            parentWindow.MinMaxInfoAsked += this.MinMaxInfo;

            var customWindow = wpfControl as ICustomWindow;
            if (customWindow == null)
            {
                log.Debug("Could not cast control to IMovableWindow");
            }
            else
            {
                customWindow.WindowMoveRequest += WindowMoveRequest;
                customWindow.WindowResizeRequest += WindowResizeRequest;
            }

            // Fallback size, kept if measuring the control does not produce a valid result.
            currentWidth = 300;
            currentHeight = 400;

            // Measures against 650 by 400 of available space; when the measure is valid, the
            // control's desired size becomes the current size, truncated to whole pixels.
            HostedControl.Measure(new System.Windows.Size(650, 400));
            if (HostedControl.IsMeasureValid)
            {
                log.Debug("Windows measure is valid");
                var myDesiredSize = HostedControl.DesiredSize;
                currentWidth = (int)myDesiredSize.Width;
                currentHeight = (int)myDesiredSize.Height;
            }
        }

        private void MinMaxInfo(ref Structures.MinMaxInfo minMax)
        {
            // Only MaxSize is changed; the position and tracking sizes keep the values the system
            // supplied.
            minMax.MaxSize = new Structures.POINT(currentWidth, currentHeight);

            log.Debug("Printing minMax: Size: {0}, Pos: {1}, MinTrack: {2}, MaxTrack: {3}", minMax.MaxSize, minMax.MaxPosition, minMax.MinTrackSize, minMax.MaxTrackSize);
        }

        private void WindowResizeRequest(Size size)
        {
            log.Debug("Windows resize request");
            Structures.RECT clientRect = new Structures.RECT();
            User32.GetClientRect(parentWindow.Handle, ref clientRect);
            Rectangle clientPosition = Structures.RECT.ToRectangle(clientRect);

            // The window rectangle is in screen coordinates, so its top-left is converted into the
            // parent's client coordinates, which is the space MoveWindow expects for a child
            // window.
            User32.GetWindowRect(parentWindow.Handle, ref clientRect);
            Rectangle windowPosition = Structures.RECT.ToRectangle(clientRect);
            Structures.POINT P = new Structures.POINT(windowPosition.X, windowPosition.Y);
            log.Debug("Moving window on resize. P: " + P.ToString() + ", Size: " + size.ToString());

            User32.ScreenToClient(User32.GetParent(parentWindow.Handle), ref P);

            // The top-left stays where it is, and the requested size becomes both the outer window
            // size and the new maximum size.
            User32.MoveWindow(parentWindow.Handle, P.X, P.Y, (int)size.Width, (int)size.Height, true);
            currentWidth = (int)size.Width;
            currentHeight = (int)size.Height;
            // Setting SizeToContent again makes the hosted source resize to its content.
            wpfHandle.SizeToContent = System.Windows.SizeToContent.WidthAndHeight;

            log.Debug("Resized window");

            HostedControl.InvalidateVisual();
        }

        private void WindowMoveRequest(Vector offset)
        {
            Structures.RECT clientRect = new Structures.RECT();
            User32.GetClientRect(parentWindow.Handle, ref clientRect);
            Rectangle clientPosition = Structures.RECT.ToRectangle(clientRect);

            User32.GetWindowRect(parentWindow.Handle, ref clientRect);
            Rectangle windowPosition = Structures.RECT.ToRectangle(clientRect);
            Structures.POINT P = new Structures.POINT(windowPosition.X, windowPosition.Y);

            User32.ScreenToClient(User32.GetParent(parentWindow.Handle), ref P);

            // A move that would cross the parent's left or top edge stops at 0: P.X 20 with offset
            // -50 gives -30, so newX is 0.
            int newX = (P.X + (int)offset.X) < 0 ? 0 : (int)(P.X + offset.X);
            int newY = (int)(P.Y + offset.Y) < 0 ? 0 : (int)(P.Y + offset.Y);

            Structures.RECT parentRect = new Structures.RECT();
            IntPtr parent = User32.GetParent(parentWindow.Handle);
            User32.GetWindowRect(parent, ref parentRect);
            Rectangle parentPosition = Structures.RECT.ToRectangle(parentRect);

            // The upper limits keep the window inside the parent's window rectangle: a parent 800
            // wide and a window 300 wide give maxX 500, so P.X 450 with offset 100 ends at 500.
            int maxX = parentPosition.Width - windowPosition.Width;
            int maxY = parentPosition.Height - windowPosition.Height;
            newX = (P.X + (int)offset.X) > maxX ? maxX : newX;
            newY = (int)(P.Y + offset.Y) > maxY ? maxY : newY;

            // Width and height come from the child's client area.
            User32.MoveWindow(parentWindow.Handle, newX, newY, clientPosition.Width, clientPosition.Height, true);
            HostedControl.InvalidateVisual();
        }

        protected void OnWindowPositionChanged(int newX, int newY)
        {
            // Every native move, including those made by WindowMoveRequest, updates the recorded
            // position here.
            PositionX = newX;
            PositionY = newY;
        }

        public override void Close()
        {
            base.Close();
            // This is queued after the base class queues its source disposal on the same
            // dispatcher, so the source is disposed before the MDI child's handle is destroyed.
            System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                {
                    parentWindow.DestroyHandle();
                }));
        }
    }
}
