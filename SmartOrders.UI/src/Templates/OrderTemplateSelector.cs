/*
 * Chooses a WPF DataTemplate for AdvancedOrderViewModel items by resource lookup, keyed by the
 * name GetDataTemplateName returns for the item's AdvancedOrderType. Any other item, or null, gets
 * null.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using NLog;
using SmartOrders.UI.Model;
using SmartOrders.UI.ViewModels;

namespace SmartOrders.UI.Templates
{
    internal class OrderTemplateSelector : DataTemplateSelector
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item != null && item is AdvancedOrderViewModel)
            {
                var order = item as AdvancedOrderViewModel;
                // The cast throws if the container is not a ContentPresenter. FindResource
                // searches upward from it and throws if no resource has that key.
                ContentPresenter presenter = (ContentPresenter) container;

                return presenter.FindResource(
                    (order.AdvancedOrderType).GetDataTemplateName()
                    ) as DataTemplate;
            }
            else
                return null;
        }
    }
}
