/*
 * Routes the two close events of a CloseOrderButton to CloseCommand on a MainViewModelBase data
 * context. Either event is ignored when the data context or the sender has another type.
 */
using NLog;
using SmartOrders.UI.ViewModels;
using SmartOrders.UI.Views.WindowsControls;
using System.Windows;
using System.Windows.Controls;

namespace SmartOrders.UI.Views.Controls
{

    public partial class BidOfferView
    {
        public BidOfferView()
        {
            InitializeComponent();
        }

        private void CloseOrderButton_CloseItemCommand(object sender, CloseTypeEventArgs e)
        {
            if (DataContext is MainViewModelBase vm &&
                sender is CloseOrderButton button)
            {
                // The Type of the button's SelectedItem becomes the command parameter.
                vm.CloseCommand.Execute(button.SelectedItem.Type);
            }
        }

        private void CloseOrderButton_DefaultCloseCommand(object sender, RoutedEventArgs e)
        {
            if (DataContext is MainViewModelBase vm &&
               sender is CloseOrderButton button)
            {
                // The default path ignores the button's selection and uses the view model's
                // DefaultCloseType.
                vm.CloseCommand.Execute(vm.DefaultCloseType);
            }
        }
    }
}
