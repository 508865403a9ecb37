/*
 * Test window that shows two System.Drawing bitmaps side by side in WPF image controls.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Drawing;
using System.IO;

namespace SmartOrders.UI.Views.ChartControls
{
    /// <summary>
    /// Interaction logic for TestWindow.xaml
    /// </summary>
    public partial class TestWindow : Window
    {
        public TestWindow()
        {
            InitializeComponent();
        }

        public void SetImageLeft(System.Drawing.Bitmap bmp)
        {
            SetImage(bmp, leftImage);
        }

        public void SetImageRight(System.Drawing.Bitmap bmp)
        {
            SetImage(bmp, rightImage);
        }

        /// <summary>
        /// Converts a GDI+ bitmap into a WPF image by encoding it as PNG into a memory stream and
        /// decoding that stream with BitmapImage.
        /// </summary>
        private void SetImage(System.Drawing.Bitmap bmp, System.Windows.Controls.Image im)
        {
            MemoryStream memStream = new MemoryStream();
            bmp.Save(memStream, System.Drawing.Imaging.ImageFormat.Png);
            // The stream is rewound after writing, so BitmapImage decodes from the start rather
            // than from the end of the data.
            memStream.Position = 0;

            BitmapImage bmi = new BitmapImage();
            bmi.BeginInit();
            bmi.StreamSource = memStream;
            bmi.EndInit();
                                                

            im.Source = bmi;
        }        
    }
}
