/*
 * A WPF image whose left-button release opens its stored address through the shell; a failure
 * shows an error dialog.
 */
using System;
using System.Diagnostics;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using BelvaNex.Forex.Windows.Controls;

namespace SmartOrders.UI.Views.WindowsControls
{
    /// <summary>
    /// Image that opens its click address in the default browser; without an address it is a
    /// plain image.
    /// </summary>
    public class ClickableImage : Image
    {
        private readonly string clickUri;

        public ClickableImage(BitmapImage source, string clickUri)
        {
            Source = source;
            this.clickUri = clickUri;
            // The hand cursor appears only when there is an address to open.
            if (!string.IsNullOrEmpty(clickUri))
                Cursor = Cursors.Hand;
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            if (string.IsNullOrEmpty(clickUri))
                return;

            try
            {
                // UseShellExecute true lets the shell pick the default handler for the address.
                Process.Start(new ProcessStartInfo(clickUri) { UseShellExecute = true });
                e.Handled = true;
            }
            catch (Exception ex)
            {
                // Any exception from Process.Start becomes an error dialog instead of escaping the
                // input handler.
                BreDialogBox.Show(ex.Message, "News", BreDialogBoxButton.OK, BreDialogBoxIcon.Error);
            }
        }
    }
}
