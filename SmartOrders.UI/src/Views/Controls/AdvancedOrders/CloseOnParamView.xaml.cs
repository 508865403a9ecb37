/*
 * Settings panel for closing positions on a parameter. Two boolean dependency properties, both
 * true by default, show or collapse the time and amount panels. The checkbox handlers pass each
 * box's checked state to the matching command on a CloseOnParamViewModel. Checking and unchecking
 * run the same command, and the IsChecked value passed as the parameter tells them apart. If the
 * DataContext is not that view model, the handlers do nothing.
 */
using System.Windows;
using System.Windows.Controls;

namespace SmartOrders.UI.Views.Controls.AdvancedOrders
{
    /// <summary>
    /// Interaction logic for CloseOnParamView.xaml
    /// </summary>
    public partial class CloseOnParamView : UserControl
    {
        public CloseOnParamView()
        {
            InitializeComponent();
        }

        // Using a DependencyProperty as the backing store for TimeVisibility.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty TimeVisibilityProperty =
            DependencyProperty.Register("TimeVisibility", typeof(bool), typeof(CloseOnParamView),
                new PropertyMetadata(true, TimeVisibilityChanged));

        /// <summary>
        /// Runs on every change of TimeVisibility, including bindings and styles; true shows the
        /// time panel and false collapses it so it takes no layout space.
        /// </summary>
        private static void TimeVisibilityChanged(DependencyObject source, DependencyPropertyChangedEventArgs ea)
        {
            CloseOnParamView view = source as CloseOnParamView;
            if (view == null) return;
            view.timePanel.Visibility = (bool)ea.NewValue ? Visibility.Visible : Visibility.Collapsed;
        }

        // Using a DependencyProperty as the backing store for AmountVisibility.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty AmountVisibilityProperty =
            DependencyProperty.Register("AmountVisibility", typeof(bool), typeof(CloseOnParamView),
                new PropertyMetadata(true, AmountVisibilityChanged));

        /// <summary>
        /// Same mapping as TimeVisibilityChanged, applied to the amount panel.
        /// </summary>
        private static void AmountVisibilityChanged(DependencyObject source, DependencyPropertyChangedEventArgs ea)
        {
            CloseOnParamView view = source as CloseOnParamView;
            if (view == null) return;
            view.amountPanel.Visibility = (bool)ea.NewValue ? Visibility.Visible : Visibility.Collapsed;
        }

        public bool TimeVisibility
        {
            get { return (bool)GetValue(TimeVisibilityProperty); }
            set { SetValue(TimeVisibilityProperty, value); }
        }

        public bool AmountVisibility
        {
            get { return (bool)GetValue(AmountVisibilityProperty); }
            set { SetValue(AmountVisibilityProperty, value); }
        }

        /// <summary>
        /// Passes the nullable IsChecked value, so the command receives true here and false from
        /// the Unchecked handler.
        /// </summary>
        private void closeAllCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            SmartOrders.UI.ViewModels.CloseOnParamViewModel viewModel = DataContext as SmartOrders.UI.ViewModels.CloseOnParamViewModel;
            if (viewModel != null) 
            {
                viewModel.CloseAllCommand.Execute(closeAllCheckBox.IsChecked);
            }
        }

        private void closeAllCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            SmartOrders.UI.ViewModels.CloseOnParamViewModel viewModel = DataContext as SmartOrders.UI.ViewModels.CloseOnParamViewModel;
            if (viewModel != null)
            {
                viewModel.CloseAllCommand.Execute(closeAllCheckBox.IsChecked);
            }
        }

        /// <summary>
        /// Sends the market-order close choice; pairs with the Unchecked handler below, which calls
        /// the same command.
        /// </summary>
        private void closeAllMarketCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            SmartOrders.UI.ViewModels.CloseOnParamViewModel viewModel = DataContext as SmartOrders.UI.ViewModels.CloseOnParamViewModel;
            if (viewModel != null)
            {
                viewModel.CloseAllMarketCommand.Execute(closeAllMarketCheckBox.IsChecked);
            }
        }

        private void closeAllMarketCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            SmartOrders.UI.ViewModels.CloseOnParamViewModel viewModel = DataContext as SmartOrders.UI.ViewModels.CloseOnParamViewModel;
            if (viewModel != null)
            {
                viewModel.CloseAllMarketCommand.Execute(closeAllMarketCheckBox.IsChecked);
            }
        }

        /// <summary>
        /// Sends the pending-order close choice; pairs with the Unchecked handler below, which
        /// calls the same command.
        /// </summary>
        private void closeAllPendingCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            SmartOrders.UI.ViewModels.CloseOnParamViewModel viewModel = DataContext as SmartOrders.UI.ViewModels.CloseOnParamViewModel;
            if (viewModel != null)
            {
                viewModel.CloseAllPendingCommand.Execute(closeAllPendingCheckBox.IsChecked);
            }
        }

        private void closeAllPendingCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            SmartOrders.UI.ViewModels.CloseOnParamViewModel viewModel = DataContext as SmartOrders.UI.ViewModels.CloseOnParamViewModel;
            if (viewModel != null)
            {
                viewModel.CloseAllPendingCommand.Execute(closeAllPendingCheckBox.IsChecked);
            }
        }
    }
}
