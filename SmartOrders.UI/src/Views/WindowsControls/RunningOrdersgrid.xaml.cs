/*
 * Declares the handler signature for close-type command events: the sender plus a
 * CloseTypeEventArgs argument.
 */
using System.Windows;
using System.Windows.Controls;
using SmartOrders.Orders;

using SmartOrders.UI.ViewModels;
using CommunityToolkit.Mvvm.Input;
using SmartOrders.UI.Messages;
using SmartOrders.UI.Model;
using CommunityToolkit.Mvvm.Messaging;

namespace SmartOrders.UI.Views.WindowsControls
{
    public delegate void CloseTypeCommandEventHandler(object sender, CloseTypeEventArgs e);
}
