/*
 * Code-behind for the news settings view that only loads its XAML.
 */
using System.Windows.Controls;

namespace SmartOrders.UI.Views.Controls.SettingsWindow;

public partial class NewsSettingsView : UserControl
{
    public NewsSettingsView()
    {
        InitializeComponent();
    }
}
