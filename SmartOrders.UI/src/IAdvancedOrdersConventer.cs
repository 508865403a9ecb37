using SmartOrders.Orders;
using SmartOrders.UI.ViewModels;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace SmartOrders.UI
{
    /// <summary>
    /// Maps advanced orders between view models and domain objects, as whole lists or one item at a
    /// time.
    /// </summary>
    public interface IAdvancedOrdersConventer
    {
        /// <summary>
        /// Converts an observable collection of AdvancedOrderViewModel to a list of AdvancedOrder
        /// </summary>
        List<AdvancedOrder> CreateAdvancedOrders(ObservableCollection<AdvancedOrderViewModel> aomv);

        /// <summary>
        /// Converts an AdvancedOrderViewModel object to an AdvancedOrder object
        /// </summary>
        AdvancedOrder CreateAdvancedOrder(AdvancedOrderViewModel vm);

        /// <summary>
        /// Converts a list of AdvancedOrder to an observable collection of AdvancedOrderViewModel
        /// </summary>
        ObservableCollection<AdvancedOrderViewModel> CreateAdvancedOrderViewModels(List<AdvancedOrder> ao);

        /// <summary>
        /// Converts an AdvancedOrder object to an AdvancedOrderViewModel object
        /// </summary>
        AdvancedOrderViewModel CreateAdvancedOrderViewModel(AdvancedOrder ao);

        /// <summary>
        /// Copies the view model state onto an existing order instead of creating a new one.
        /// </summary>
        void UpdateAdvancedOrder(AdvancedOrderViewModel vm, AdvancedOrder ao);

        /// <summary>
        /// Updates an existing view model from the order, so existing bindings to it are kept.
        /// </summary>
        void UpdateAdvancedOrderViewModel(AdvancedOrder ao, AdvancedOrderViewModel vm);
    }
}
