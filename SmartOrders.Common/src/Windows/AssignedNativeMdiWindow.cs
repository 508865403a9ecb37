/*
 * Subclasses an existing native MDI child window by attaching its handle to a NativeWindow, so its
 * messages pass through WndProc first. Moves are reported as client coordinates through
 * PositionChanged, and a WM_GETMINMAXINFO request lets subscribers edit the size limits in place.
 * WM_CLOSE destroys the window directly, and the system size, minimize and maximize commands are
 * swallowed so the user cannot use them. Every other message goes on to the window's previous
 * procedure.
 */
using BelvaNex.NativeLib;
using BelvaNex.NativeLib.Structures;
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace SmartOrders.Windows
{
    public class AssignedNativeMdiWindow : NativeWindow
    {
        static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();
        IntPtr mdiClientHandle;
        public event EventHandler WindowDestroyed;
        public event Action<int, int> PositionChanged;
        public event MinMaxInfoHandler MinMaxInfoAsked;

        public AssignedNativeMdiWindow(IntPtr myHandle, IntPtr mdiClientHandle)
        {
            // After AssignHandle, messages for this handle arrive in WndProc before the original
            // window procedure.
            AssignHandle(myHandle);
            this.mdiClientHandle = mdiClientHandle;
        }

        protected override void OnHandleChange()
        {
            base.OnHandleChange();
            log.Debug("MDI child, handle changed: {0:X}", Handle.ToInt64());
        }

        protected override void WndProc(ref System.Windows.Forms.Message m)
        {
            bool handled = false;

            switch ((WindowMessage)m.Msg)
            {
                case WindowMessage.WM_CLOSE:
                    User32.DestroyWindow(Handle);
                    break;
                case WindowMessage.WM_MOVE:
                    {
                        // WM_MOVE packs the client-area x in the low word and y in the high word;
                        // the short cast keeps the sign, so 0xFFF6 becomes -10 for a window partly
                        // left of or above its parent.
                        int x = (short)(Native.LoWord(m.LParam));
                        int y = (short)(Native.HiWord(m.LParam));
                        OnPositionChanged(x, y);
                        break;
                    }
                case WindowMessage.WM_CHILDACTIVATE:
                    break;
                case WindowMessage.WM_GETMINMAXINFO:
                    // The struct is copied out of the message, edited by subscribers, then copied
                    // back so the system reads the changed limits; false leaves the previous
                    // contents alone before the copy.
                    MinMaxInfo minMaxInfo = (MinMaxInfo)Marshal.PtrToStructure(m.LParam, typeof(MinMaxInfo));
                    OnMinMaxInfo(ref minMaxInfo);
                    Marshal.StructureToPtr(minMaxInfo, m.LParam, false);
                    break;
                case WindowMessage.WM_ACTIVATE:
                    break;
                case WindowMessage.WM_MENUCHAR:
                    break;
                case WindowMessage.WM_SETFOCUS:
                    break;
                case WindowMessage.WM_SIZE:
                    break;
                case WindowMessage.WM_SYSCOMMAND:
                    log.Debug("Mdi Sys Command");
                    // The low four bits of wParam are used by the system, so they are masked off
                    // before the command is compared.
                    switch ((SystemCommand)(m.WParam.ToInt32() & 0xfff0))
                    {
                        case SystemCommand.SC_SIZE:
                        case SystemCommand.SC_MINIMIZE:
                        case SystemCommand.SC_MAXIMIZE:
                            // Returning here skips base.WndProc, so the default procedure never
                            // performs these commands.
                            m.Result = new IntPtr(1);
                            return;
                    }
                    break;
                case WindowMessage.WM_GETTEXT:
                    break;
                case WindowMessage.WM_MDIACTIVATE:
                    break;
                case WindowMessage.WM_PAINT:
                    break;
                case WindowMessage.WM_WINDOWPOSCHANGING: // for changes in position of this window
                    break;
            }

            // handled is never set, so every message except the swallowed system commands reaches
            // the previous procedure.
            if (!handled)
            {
                base.WndProc(ref m);
            }
        }

        private void OnMinMaxInfo(ref MinMaxInfo minMax)
        {
            // Copying the delegate first keeps the null check and the call on the same subscriber
            // list if a subscriber detaches in between.
            var handler = MinMaxInfoAsked;
            if (handler != null)
                handler(ref minMax);
        }

        protected void OnWindowDestroyed()
        {
            var handler = WindowDestroyed;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        protected void OnPositionChanged(int x, int y)
        {
            var handler = PositionChanged;
            if (handler != null)
                handler(x, y);
        }
    }
}
