/*
 * Static entry points that show a modal message dialog or a modeless marquee (progress) dialog,
 * each built as a BreDialogWindow. The many Show overloads fill in defaults (OK button, no icon,
 * MessageBoxResult.None as default) and funnel into two core methods: one without an owner, and
 * one taking a native window handle. Overloads that take a WPF Window turn it into its handle
 * through WindowInteropHelper, and a null Window falls back to the ownerless path. When a handle
 * is given, the owner is disabled with User32.EnableWindow while the dialog is up. TryShow wraps
 * the ownerless path and reports failure instead of throwing.
 */
using BelvaNex.NativeLib;
using System;
using System.Windows;
using System.Windows.Interop;

namespace BelvaNex.Forex.Windows.Controls
{
    public sealed class BreDialogBox
    {
        /// <summary>
        /// Shared dictionary copied onto every dialog window created here; the window looks up its
        /// icon geometry in it by the icon's enum name, so it needs setting before any dialog with
        /// an icon is shown.
        /// </summary>
        public static ResourceDictionary Resources { get; set; }

        public static MessageBoxResult Show(string text)
             => Show(text, string.Empty, BreDialogBoxButton.OK, BreDialogBoxIcon.None);

        public static MessageBoxResult Show(string text, string caption)
            => Show(text, caption, BreDialogBoxButton.OK, BreDialogBoxIcon.None);

        public static MessageBoxResult Show(Window owner, string text, string caption)
        {
            // A null owner is not an error: the call goes to the ownerless overload, which shows
            // the dialog with no window disabled.
            if(owner!=null)
                return Show((new WindowInteropHelper(owner)).Handle, text, caption, BreDialogBoxButton.OK, BreDialogBoxIcon.None);
            else
                return Show(text, caption);
        }
            
        public static MessageBoxResult Show(IntPtr owner, string text, string caption)
        => Show(owner, text, caption, BreDialogBoxButton.OK, BreDialogBoxIcon.None);

        public static MessageBoxResult Show(
            string text, 
            string caption,
            BreDialogBoxButton button, 
            BreDialogBoxIcon icon)
             => Show(text, caption, button, icon, MessageBoxResult.None);
        

        public static MessageBoxResult Show(
            string text,
            string caption,
            BreDialogBoxButton button, 
            BreDialogBoxIcon icon,
            MessageBoxResult defaultResult)
        {
            // The last argument false selects the normal button layout with the marquee progress
            // bar collapsed.
            var db = new BreDialogWindow(text, caption, button, icon, defaultResult, false);
            db.Resources = Resources;
            db.ShowDialog();
            // This is the window's own MessageBoxResult, set only by a button click, so closing
            // the dialog another way returns MessageBoxResult.None.
            return db.DialogResult;
        }

        public static MessageBoxResult Show(
           Window owner,
            string text,
            string caption,
            BreDialogBoxButton button,
            BreDialogBoxIcon icon)
        {
            if(owner!=null)
                return Show((new WindowInteropHelper(owner)).Handle, text, caption, button, icon);
            
            return
                Show(text, caption, button, icon);
        }

        public static MessageBoxResult Show(
                Window owner,
                string text,
                string caption,
                BreDialogBoxButton button,
                BreDialogBoxIcon icon,
                MessageBoxResult defaultResult)
        {
            if (owner != null)
                return Show((new WindowInteropHelper(owner)).Handle, text, caption, button, icon, defaultResult);

            return
                  Show(text, caption, button, icon, defaultResult);
        }

        public static MessageBoxResult Show(
            IntPtr owner,
            string text,
            string caption,
            BreDialogBoxButton button,
            BreDialogBoxIcon icon)
            => Show(owner, text, caption, button, icon, MessageBoxResult.None);

        public static MessageBoxResult Show(
            IntPtr owner,
            string text,
            string caption,
            BreDialogBoxButton button,
            BreDialogBoxIcon icon,
            MessageBoxResult defaultResult)
        {
            var db = new BreDialogWindow(text, caption, button, icon, defaultResult, false);
            db.Resources = Resources;
            // No WPF Owner is set for a raw handle, so the owner is disabled by hand to keep it
            // from taking input while ShowDialog blocks, then enabled again once the dialog
            // closes.
            User32.EnableWindow(owner, false);
            db.ShowDialog();
            User32.EnableWindow(owner, true);
            return db.DialogResult;
        }

        public static IBreMarqueeDialogBox ShowMarquee(string text, string caption)
        {
            // Marquee mode has no buttons and uses Show rather than ShowDialog, so this returns at
            // once; the caller ends the dialog through IBreMarqueeDialogBox.Hide.
            var db = new BreDialogWindow(text, caption, BreDialogBoxButton.None, BreDialogBoxIcon.None, MessageBoxResult.None, true);
            db.Resources = Resources;
            db.Show();
            return db;
        }

        public static IBreMarqueeDialogBox ShowMarquee(IntPtr owner, string text, string caption)
        {
            // The owner is disabled before the dialog appears, and SetOwner records the handle so
            // that Hide can enable it again when it closes the marquee.
            User32.EnableWindow(owner, false);
            var dialog =  ShowMarquee(text, caption);
            dialog.SetOwner(owner);
            return dialog;
        }

        public static IBreMarqueeDialogBox ShowMarquee(Window owner, string text, string caption)
        {
            if (owner != null)
            {
                return
                    ShowMarquee((new WindowInteropHelper(owner)).Handle, text, caption);
            }
            else
                return
                      ShowMarquee(text, caption);
        }

        public static bool TryShow(
            string text,
           string caption,
           BreDialogBoxButton button,
           BreDialogBoxIcon icon,
           MessageBoxResult defaultResult,
           out MessageBoxResult result)
        {
            // Stays None if anything throws while the window is built or shown, in which case
            // false is returned.
            result = MessageBoxResult.None;
            try
            {
                var db = new BreDialogWindow(text, caption, button, icon, defaultResult, false);
                db.Resources = Resources;
                db.ShowDialog();
                result = db.DialogResult;
            }
            catch
            {
                return
                    false;
            }
            return true;

        }
    }
}
