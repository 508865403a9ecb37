/*
 * Code-behind for the margin pip value control that only loads its XAML.
 */
using System.Windows.Controls;

namespace SmartOrders.UI.Views.Controls;

public partial class MarginPipValue : UserControl
{
    public MarginPipValue()
    {
        InitializeComponent();
    }
}
