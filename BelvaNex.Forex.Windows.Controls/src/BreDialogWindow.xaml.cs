/*
 * Code-behind for the message and marquee dialog window. The constructor sets the title and text,
 * builds one button for each BreDialogBoxButtonAttribute on the chosen enum field, takes its icon
 * shape from a Path resource, and collapses the parts that have no content. A button click stores
 * that button's result in DialogResult and closes the window. In marquee mode the window is
 * reached through IBreMarqueeDialogBox, whose Hide enables the recorded owner window again and
 * closes the dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using BelvaNex.NativeLib;

namespace BelvaNex.Forex.Windows.Controls
{
    /// <summary>
    /// Interaction logic for BreDialogWindow.xaml
    /// </summary>
    public sealed partial class BreDialogWindow : BreWindow, IBreMarqueeDialogBox
    {
        /// <summary>
        /// Native handle disabled by BreDialogBox.ShowMarquee; IntPtr.Zero means no owner was
        /// given, so CleanMarquee has nothing to enable.
        /// </summary>
        private IntPtr marqueeOwner = IntPtr.Zero;

        private BreDialogWindow()
        {
            InitializeComponent();
            ShowInTaskbar = false;
        }

        internal BreDialogWindow(string text, string caption, BreDialogBoxButton button, BreDialogBoxIcon icon, MessageBoxResult defaultResult, bool isMarqueeProgresBar): this()
        {
            Title = caption;
            tbText.Text = text;
            InitButtons(button, defaultResult);
            // The icons are looked up in BreDialogBox.Resources, so it is assigned before SetIcon.
            Resources = BreDialogBox.Resources;
            SetIcon(icon);
            SetLayoutVisibility(isMarqueeProgresBar, icon);
        }

        

        private void  SetLayoutVisibility(bool isMarqueeProgresBar, BreDialogBoxIcon icon)
        {
            if (string.IsNullOrEmpty(tbText.Text))
                tbText.Visibility = Visibility.Collapsed;
            if (icon == BreDialogBoxIcon.None)
                dialogBoxPath.Visibility = Visibility.Collapsed;
            marqueeProgressBar.Visibility = isMarqueeProgresBar ? Visibility.Visible : Visibility.Collapsed;
        }

        public MessageBoxResult DialogResult { get; private set; }

        private void InitButtons(BreDialogBoxButton button,  MessageBoxResult defaultResult)
        {
            // The button value is looked up as a field by its name, so it must be a named member
            // of BreDialogBoxButton; an undefined or combined value has no field, and GetField
            // returns null.
            var fi =  typeof(BreDialogBoxButton).GetField(button.ToString());
            object[] attr = fi.GetCustomAttributes(typeof(BreDialogBoxButtonAttribute), false);
            List<BreDialogBoxButtonAttribute> buttons = new List<BreDialogBoxButtonAttribute>();
            foreach (object o in attr)
            {
                BreDialogBoxButtonAttribute buttonAttribute = o as BreDialogBoxButtonAttribute;
                if (buttonAttribute != null)
                {
                    buttons.Add(buttonAttribute);
                }
            }
            // Panel order follows each attribute's Index, not the order in which reflection
            // returns the attributes.
            buttons = buttons
                .OrderBy(adb => adb.Index)
                .ToList();
            foreach (BreDialogBoxButtonAttribute dialogButton in buttons)
            {
                BreDialogButton button1 = new BreDialogButton(dialogButton.Result);
                button1.Width = 70;
                button1.Content = new TextBlock() { Text = dialogButton.ButtonName };
                button1.Click += DialogButonClick;
                button1.Margin = new Thickness(10, 0, 0, 0);
                buttonPanel.Children.Add(button1);
                // The button whose result equals defaultResult gets logical focus; if none
                // matches, no button is focused, and if several match, the last one added wins.
                if (button1.Result == defaultResult)
                    FocusManager.SetFocusedElement(this, button1);
            }
        }
        

        private void SetIcon( BreDialogBoxIcon icon)
        {
            if (icon != BreDialogBoxIcon.None)
            {
                try
                {
                    // The resource key is the icon's enum name, e.g. "Warning" for a Warning icon.
                    // A missing key leaves the icon unchanged, and a resource that is not a Path
                    // throws on the cast, which the empty catch ignores.
                    Path resource = (Path)Resources[icon.ToString()];
                    if (resource != null)
                    {
                        dialogBoxPath.Data = resource.Data;
                        dialogBoxPath.Fill = resource.Fill;
                        dialogBoxPath.Visibility = Visibility.Visible;
                    }

                }
                catch
                {
                }
            }
        }
        

        private void DialogButonClick(object sender, RoutedEventArgs e)
        {
            BreDialogButton db = sender as BreDialogButton;
            if (db != null)
            {
                // Only BreDialogButton senders close the window, and each button carries the
                // result it reports.
                DialogResult = db.Result;
                Close();
            }
        }

        #region IBreMarqueeDialogBox

        private void CleanMarquee()
        {
            // Enabling the owner before Close gives it back its input once the marquee disappears.
            if(marqueeOwner!=IntPtr.Zero)
                User32.EnableWindow(marqueeOwner, true);
            Close();
        }

        IntPtr IBreMarqueeDialogBox.Owner => marqueeOwner;

        void IBreMarqueeDialogBox.SetOwner(IntPtr owner)
                    => marqueeOwner = owner;

        void IBreMarqueeDialogBox.Hide()
        {
            CleanMarquee();
        }

        #endregion


    }
}
