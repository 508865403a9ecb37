/*
 * Code-behind for the order settings view; its constructor only loads the XAML component and adds
 * no logic of its own here.
 */
using CommunityToolkit.Mvvm.Messaging;
using BelvaNex.Forex.Windows.Controls;
using BelvaNex.NativeLib;
using SmartOrders.UI.Messages;
using System.Windows;
using System.Windows.Controls;
using Color = System.Windows.Media.Color;

namespace SmartOrders.UI.Views.Controls.SettingsWindow;

public partial class OrderSettingsView : UserControl
{
    public OrderSettingsView()
    {
        InitializeComponent();
    }
}
