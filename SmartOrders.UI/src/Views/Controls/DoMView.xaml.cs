/*
 * Tells the view model whenever the depth-of-market expander opens or closes. Both events execute
 * the same command with the view itself as the parameter, so the parameter does not say which of
 * the two happened.
 */
using NLog;
using SmartOrders.UI.ViewModels;
using SmartOrders.UI.Views.WindowsControls;
using System.Windows;
using System.Windows.Controls;

namespace SmartOrders.UI.Views.Controls
{
    public partial class DoMView
    {
        public DoMView()
        {
            InitializeComponent();

        }

        private void Expander_Expanded(object sender, RoutedEventArgs e)
        {
            if (DataContext is MainViewModelBase vm)
            {
                vm.DepthOfMarketIsExpandedChanged.Execute(this);
            }
        }

        private void Expander_Collapsed(object sender, RoutedEventArgs e)
        {
            if (DataContext is MainViewModelBase vm)
            {
                vm.DepthOfMarketIsExpandedChanged.Execute(this);
            }
        }
    }
}
