using System.Windows.Controls;

namespace SmartOrders.UI.Views.Controls.SettingsWindow;

/// <summary>
/// Interaction logic for ChartingSettingsView.xaml
/// </summary>
public partial class ChartingSettingsView : UserControl
{
    /// <summary>
    /// Loads the XAML layout; all behaviour is declared in the markup.
    /// </summary>
    public ChartingSettingsView()
    {
        InitializeComponent();
    }
}
