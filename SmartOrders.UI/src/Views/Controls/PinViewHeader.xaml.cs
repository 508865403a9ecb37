/*
 * Code-behind for the pin view header that only loads its XAML.
 */
using SmartOrders.UI.Messages;
using System.Windows.Controls;

namespace SmartOrders.UI.Views.Controls;

public partial class PinViewHeader : UserControl
{
    public PinViewHeader()
    {
        InitializeComponent();
    }
}
