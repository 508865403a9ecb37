/*
 * Code-behind for the low/high view; it only loads the XAML-defined content.
 */
using NLog;
using System.Windows;
using System.Windows.Controls;

namespace SmartOrders.UI.Views.Controls
{

    public partial class LowHighView
    {

        public LowHighView()
        {
            InitializeComponent();
        }
    }
}
