/*
 * Code-behind for the settings About view that only loads its XAML.
 */
using System.Windows.Controls;

namespace SmartOrders.UI.Views.Controls.SettingsWindow;

public partial class SettingsWindowAbout : UserControl
{
    public SettingsWindowAbout()
    {
        InitializeComponent();
    }
}
