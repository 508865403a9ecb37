/*
 * One-cancels-other order form. It disables its inputs while an order-state message reports
 * running, and forwards name and instrument edits to an OcoViewModel.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Messaging;
using SmartOrders.UI.Messages;
using SmartOrders.UI.ViewModels;

namespace SmartOrders.UI.Views.Controls.AdvancedOrders
{
    /// <summary>
    /// Interaction logic for OneCancelsOtherView.xaml
    /// </summary>
    public partial class OneCancelsOtherView : UserControl
    {
        public OneCancelsOtherView()
        {
            InitializeComponent();
            // WeakReferenceMessenger holds the view weakly, so this registration does not keep a
            // closed view alive.
            WeakReferenceMessenger.Default.Register<OrderStateChangeMessage>(this, OnOrderStateChanged);
        }

        private void OnOrderStateChanged(object sender, OrderStateChangeMessage message)
        {
            wrapPanel.IsEnabled = !message.IsRunning;
        }

        /// <summary>
        /// Runs on every key release and passes the view itself to the command rather than the
        /// text.
        /// </summary>
        private void shortName_KeyUp(object sender, KeyEventArgs e)
        {
            OcoViewModel viewModel = DataContext as OcoViewModel;
            if (viewModel != null)
            {
                viewModel.OrderShortNameChanged.Execute(this);
            }
        }

        /// <summary>
        /// Passes the newly selected item, which may be null when the selection is cleared.
        /// </summary>
        private void FirstOrderInstrument_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            OcoViewModel viewModel = DataContext as OcoViewModel;
            ComboBox senderComboBox = sender as ComboBox;
            if (viewModel != null && senderComboBox != null)
            {
                viewModel.FirstOrderInstrumentNameChanged.Execute(senderComboBox.SelectedItem);
            }
        }

        private void SecondOrderInstrument_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            OcoViewModel viewModel = DataContext as OcoViewModel;
            ComboBox senderComboBox = sender as ComboBox;
            if (viewModel != null && senderComboBox != null)
            {
                viewModel.SecondOrderInstrumentNameChanged.Execute(senderComboBox.SelectedItem);
            }
        }

        
    }
}
