/*
 * Code-behind for the instrument and size view; it only loads the XAML-defined content.
 */
using NLog;
using System.Windows;
using System.Windows.Controls;

namespace SmartOrders.UI.Views.Controls
{

    public partial class InstrumentAndSizeView
    {

        public InstrumentAndSizeView()
        {
            InitializeComponent();
        }
    }
}
