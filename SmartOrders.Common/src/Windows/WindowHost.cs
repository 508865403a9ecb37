/*
 * Provides the base for windows that host a WPF control on a chart, plus two factories.
 * CreatePinWindow places the control as a child window directly on the chart. CreateMdiChildWindow
 * creates a new MDI child of the same window class as an existing one, strips its frame,
 * subclasses it and hosts the control inside. WpfWindowHost does the shared work through an
 * HwndSource; its Close first lets an ICloseable control close itself, then disposes the source on
 * a later dispatcher pass.
 */
using BelvaNex.NativeLib;
using BelvaNex.NativeLib.Structures;
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;

namespace SmartOrders.Windows
{
    public abstract class WindowHostBase
    {
        public abstract IntPtr Handle { get; }

        public abstract void Close();

        public virtual int PositionX { get; protected set; }

        public virtual int PositionY { get; protected set; }

        /// <summary>
        /// Built from PositionX and PositionY on each read, so it follows the recorded position.
        /// </summary>
        public Point Position { get { return new Point(PositionX, PositionY); } }

        public virtual int Width { get; protected set; }

        public virtual int Height { get; protected set; }

        public virtual string ParentInstrument { get; protected set; }

        public WindowHostBase() { }

        /// <summary>
        /// The pinned window sizes itself to its content, so width and height are not passed on.
        /// </summary>
        public static WindowHostBase CreatePinWindow(string instrumentName, int x, int y, int width, int height, IntPtr chartHandle, System.Windows.Controls.Control wpfControl)
        {
            var window = new PinnedWpfWindowHost(x, y, instrumentName, chartHandle, wpfControl);
            return window;
        }

        public static WindowHostBase CreateMdiChildWindow(string instrumentName, int x, int y, int width, int height, IntPtr mdiChildHandle, IntPtr mdiClientHandle, System.Windows.Controls.Control visualRoot)
        {
            // The class name of the existing MDI child, read into a buffer of 100 characters, lets
            // the new window share its registered class and window procedure.
            StringBuilder className = new StringBuilder(100);
            User32.GetClassName(mdiChildHandle, className, className.Capacity);
            string windowTitle = "[" + instrumentName + "]";
            // The style is copied from the existing child, and then the maximize and minimize
            // boxes, sizing border, system menu, caption and maximized state are removed, so the
            // new child shows no title bar and cannot be resized by the user.
            WindowStyles style = (WindowStyles)(int)User32.GetWindowLongPtr(mdiChildHandle, GetWindowLongIndex.GWL_STYLE);
            style = style & ~WindowStyles.MaximizeBox;
            style = style & ~WindowStyles.MinimizeBox;
            style = style & ~WindowStyles.SizeBox;
            style = style & ~WindowStyles.SysMenu;
            style = style & ~WindowStyles.Caption;
            style = style & ~WindowStyles.Maximize;

            // The title is the instrument in brackets, such as "[EURUSD]"; the window is created
            // as a child of the given MDI client with this process's module handle.
            IntPtr h = User32.CreateMDIWindowW(className.ToString(), windowTitle, (int)style, x, y, width, height, mdiClientHandle, Kernel32.GetModuleHandle(null), IntPtr.Zero);
            // The handle is subclassed before the host is built, so the host can subscribe to its
            // events in its constructor.
            AssignedNativeMdiWindow assignedWindow = new AssignedNativeMdiWindow(h, mdiClientHandle);
            MdiWpfWindowHost window = new MdiWpfWindowHost(x, y, instrumentName, assignedWindow, visualRoot);

            return window;
        }
    }

    public class WpfWindowHost : WindowHostBase
    {
        protected HwndSource wpfHandle;
        static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

        public override IntPtr Handle
        {
            get { return wpfHandle.Handle; }
        }

        public Control HostedControl { get; private set; }

        protected WpfWindowHost(int x, int y, string parentInstrument, IntPtr parentHandle, Control wpfControl)
        {
            ParentInstrument = parentInstrument;

            // The source is a visible, borderless child of parentHandle at x, y that clips its
            // siblings and children; CS_DBLCLKS makes it receive double-click messages.
            var param = new HwndSourceParameters()
            {
                PositionX = x,
                PositionY = y,
                WindowClassStyle = (int)ClassStyles.CS_DBLCLKS,
                ExtendedWindowStyle = 0,
                ParentWindow = parentHandle,
                WindowStyle = unchecked((int)(WindowStyles.ChildWindow | WindowStyles.Visible | WindowStyles.ClipSiblings | WindowStyles.ClipChildren)), // no border style
                UsesPerPixelOpacity = true,
                AcquireHwndFocusInMenuMode = true,
                AdjustSizingForNonClientArea = true,
            };

            wpfHandle = new HwndSource(param);
            wpfHandle.RootVisual = wpfControl;
            // Once the control becomes the root visual, the source takes its size from the
            // control's size.
            wpfHandle.SizeToContent = System.Windows.SizeToContent.WidthAndHeight;
            HostedControl = wpfControl;
        }

        public override void Close()
        {
            CloseControl();
            // Disposal is queued on the current thread's dispatcher, so it runs after the current
            // message; errors are logged there instead of reaching the dispatcher loop.
            System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    wpfHandle.Dispose();
                }
                catch (Exception ex)
                {
                    log.Error("Error while closing window");
                    log.Error(ex.Message);
                    log.Error(ex.StackTrace);
                }
            }));
        }

        void CloseControl()
        {
            try
            {              
                DoCloseControl();
            }
            catch (Exception ex)
            {
                // Failures while closing the control are logged with the handle in hex and do not
                // stop the source from being disposed.
                log.Error<IntPtr>("Error while closing control with Handle {0:X}", this.Handle);
                log.Error(ex.Message);
                log.Error(ex.StackTrace);   
            }
        }

        private void DoCloseControl()
        {
            // Controls that do not implement ICloseable are not notified.
            var closeable = HostedControl as ICloseable;
            if (closeable == null)
            {   }
            else closeable.Close();
        }
    }
}
