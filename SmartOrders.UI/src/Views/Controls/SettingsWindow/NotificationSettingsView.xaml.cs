/*
 * Code-behind for the notification settings view; its constructor only loads the XAML component.
 */
using BelvaNex.Forex.Windows.Controls;
using System.Windows;
using System.Windows.Controls;

namespace SmartOrders.UI.Views.Controls.SettingsWindow;

public partial class NotificationSettingsView : UserControl
{
    public NotificationSettingsView()
    {
        InitializeComponent();
    }
}
