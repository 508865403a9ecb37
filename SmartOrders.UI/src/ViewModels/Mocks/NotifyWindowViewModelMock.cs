/*
 * Sample data for a notification window view model. The constructor sets fixed title, header and
 * description strings and loads two images from pack URIs inside the SmartOrders.UI assembly. All
 * properties have private setters and are set only in the constructor.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using SmartOrders.MT4;
using SmartOrders.UI.Model;

namespace SmartOrders.UI.ViewModels.Mocks
{
    public class NotifyWindowViewModelMock : ViewModel
    {
        public string WindowTitle { get; private set; }
        public string OrderHeader { get; private set; }
        public ImageSource ResultImage { get; private set; }
        public ImageSource LogoImage { get; private set; }
        public string ShortDescription { get; private set; }
        public string LongDescription { get; private set; }

        public NotifyWindowViewModelMock()
        {
            WindowTitle = "OrderID #1234567";
            OrderHeader = "OrderID #1234567";

            ResultImage = LoadImage("pack://application:,,,/SmartOrders.UI;component/Images/accept.png");
            LogoImage = LoadImage("pack://application:,,,/SmartOrders.UI;component/Images/fenroVex.png");
            ShortDescription = "OrderID opened";
            LongDescription = "OrderID opened with price 1.3gggggggggggggggg2322";
        }

        /// <summary>
        /// Any exception thrown while building the Uri or the BitmapImage is caught and replaced by
        /// an empty BitmapImage, so image loading never makes the constructor throw.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes",
            Justification = "This method should not fail under any circumstances. UI is more important that " +
                            "application function")]
        private BitmapImage LoadImage(string uri)
        {
            try
            {
                Uri u = new Uri(uri);
                return new BitmapImage(u);
            }
            catch (Exception)
            {
                return new BitmapImage();
            }

        }
    }
}
