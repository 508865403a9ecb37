/*
 * Code-behind for the buy/sell view; it only loads the XAML-defined content.
 */
using NLog;
using SmartOrders.UI.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace SmartOrders.UI.Views.Controls
{

    public partial class BuySellView
    {
        public BuySellView()
        {
            InitializeComponent();

        }
    }
}
