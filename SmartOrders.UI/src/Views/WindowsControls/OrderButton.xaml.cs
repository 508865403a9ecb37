/*
 * Code-behind for the order button that adds a NormalBorder brush dependency property, defaulting
 * to a grey solid brush, for the XAML to use.
 */
using NLog;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SmartOrders.UI.Views.WindowsControls
{

    public partial class OrderButton
    {
        /// <summary>
        /// The default brush is created once in the metadata and shared by every instance that does
        /// not set its own.
        /// </summary>
        public static DependencyProperty NormalBorderProperty = DependencyProperty.Register("NormalBorder", typeof(Brush), typeof(OrderButton), new PropertyMetadata(new SolidColorBrush(Color.FromRgb(120, 120, 120))));
        public Brush NormalBorder
        {
            get { return (Brush)GetValue(NormalBorderProperty); }
            set { SetValue(NormalBorderProperty, value); }
        }
        public OrderButton()
        {
            InitializeComponent();
        }
    }
}
