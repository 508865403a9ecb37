using System;
using BelvaNex.Forex.Windows.Controls;
using CommunityToolkit.Mvvm.Messaging;
using SmartOrders.UI.Messages;
using SmartOrders.UI.ViewModels;

namespace SmartOrders.UI.Views
{
    /// <summary>
    /// Interaction logic for SettingsWindowView.xaml
    /// </summary>
    public partial class SettingsWindowView : BreWindow
    {
        /// <summary>
        /// Announces the window as open; WindowClosed sends the matching closed state. Confirm
        /// hands the edited settings on to the panels as SettingsUpdateMessage; both buttons close.
        /// </summary>
        public SettingsWindowView()
        {
            InitializeComponent();
            Closed += WindowClosed;
            WeakReferenceMessenger.Default.Send(new WindowSettingsStateMessage(true));
            WeakReferenceMessenger.Default.Register<SettingsSaveMessage>(this, OnSettingsSaveMessage);
            WeakReferenceMessenger.Default.Register<SettingsCancelMessage>(this, (r, msg) => Close());
        }

        public void SetViewModel(SettingsWindowViewModel viewModel)
        {
            DataContext = viewModel;
        }

        private void OnSettingsSaveMessage(object sender, SettingsSaveMessage msg)
        {
            WeakReferenceMessenger.Default.Send(new SettingsUpdateMessage(msg.OrderOptions, msg.ChartingOptions, msg.NewsSettings));
            Close();
        }

        private void WindowClosed(object sender, EventArgs e)
        {
            WeakReferenceMessenger.Default.UnregisterAll(this);
            WeakReferenceMessenger.Default.Send(new WindowSettingsStateMessage(false));
        }
    }
}
