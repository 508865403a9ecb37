using System;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using SmartOrders.Data;

namespace SmartOrders.UI.ViewModels
{
    /// <summary>
    /// Content of one toast notification. The title heads both the window and the text; the result
    /// image is Images/&lt;icon description&gt;.png (none for NotifyIcon.None).
    /// </summary>
    public class NotifyWindowViewModel : ViewModel
    {
        private const string ImagesUri = "pack://application:,,,/SmartOrders.UI;component/Images/";

        public string WindowTitle { get; private set; }
        public string OrderHeader { get; private set; }
        public ImageSource ResultImage { get; private set; }
        public ImageSource LogoImage { get; private set; }
        public string ShortDescription { get; private set; }
        public string LongDescription { get; private set; }

        public NotifyWindowViewModel(NotifyIcon notifyIcon, string title, string shortDescription, string longDescription)
        {
            WindowTitle = title;
            OrderHeader = title;
            if (notifyIcon != NotifyIcon.None)
                ResultImage = LoadImage(ImagesUri + notifyIcon.GetDescription() + ".png");
            LogoImage = LoadImage(ImagesUri + "fenroVex.png");
            ShortDescription = shortDescription;
            LongDescription = longDescription;
        }

        /// <summary>
        /// A missing image gives an empty bitmap, so the notification still shows its text.
        /// </summary>
        private static BitmapImage LoadImage(string uri)
        {
            try
            {
                return new BitmapImage(new Uri(uri));
            }
            catch (Exception)
            {
                return new BitmapImage();
            }
        }
    }
}
