/*
 * Extension method that tells whether a panel holds any child elements.
 */
using System.Windows.Controls;

namespace SmartOrders.UI.Views.Controls;

public static class PanelExtensions
{
    public static bool HasChildren(this Panel panel)
    {
        // True only when Children exists and has at least one element.
        return panel.Children != null && panel.Children.Count > 0;
    }
}
