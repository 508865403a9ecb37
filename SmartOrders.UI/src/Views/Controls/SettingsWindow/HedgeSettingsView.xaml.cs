using System.Windows.Controls;

namespace SmartOrders.UI.Views.Controls.SettingsWindow;

/// <summary>
/// Interaction logic for HedgeSettingsView.xaml
/// </summary>
public partial class HedgeSettingsView : UserControl
{
    /// <summary>
    /// Loads the XAML layout; all behaviour is declared in the markup.
    /// </summary>
    public HedgeSettingsView()
    {
        InitializeComponent();
    }
}
