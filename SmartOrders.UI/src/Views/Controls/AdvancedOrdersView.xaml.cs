/*
 * Code-behind for the advanced orders list that reacts to messenger messages and forwards
 * selection changes to the view model. The constructor registers three handlers with the weak
 * reference messenger, so the registrations do not keep the view alive. A list modification
 * re-selects an item and refocuses the list. The two enable messages toggle the management bar.
 * Every selection change, including those made by these handlers, reaches
 * AdvancedOrdersViewModel.SelectionChanged as an index.
 */
using CommunityToolkit.Mvvm.Messaging;
using NLog;
using SmartOrders.UI.Messages;
using SmartOrders.UI.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace SmartOrders.UI.Views.Controls
{
    public partial class AdvancedOrdersView
    {
        private static Logger log = LogManager.GetCurrentClassLogger();

        public AdvancedOrdersView()
        {
            InitializeComponent();
            WeakReferenceMessenger.Default.Register<ListModifiedMessage>(this, OnListModified);            
            WeakReferenceMessenger.Default.Register<EAEnabledChangedMessage>(this, OnEAEnabledChanged);
            WeakReferenceMessenger.Default.Register<AdvMgmtBarEnableMessage>(this, OnAdvMgmtBarEnableMessage);
            advancedOrderType.SelectedIndex = 0;
        }

        #region private methods

        protected virtual void OnListModified(object sender, ListModifiedMessage msg)
        {
            var index = msg.Index;
            var count = listView.Items.Count;
            if (count > 0 && msg.Length != 0)
            {
                while (index >= count) index--;
                listView.SelectedItem = listView.Items[index];
                listView.Focus();
            }
        }

        private void OnEAEnabledChanged(object sender, EAEnabledChangedMessage msg)
        {
            advancedOrderManagementBar.IsEnabled = msg.EAEnabled;
        }

        private void OnAdvMgmtBarEnableMessage(object sender, AdvMgmtBarEnableMessage msg)
        {
            log.Debug("Odebrano wiadomosc {0}", msg.IsEnabled);
            // Both message types set the same IsEnabled, so whichever arrives last decides the
            // bar's state.
            advancedOrderManagementBar.IsEnabled = msg.IsEnabled;
        }

        #endregion

        private void OnListLoaded(object sender, RoutedEventArgs e)
        {
            if (listView.Items.Count > 0)
            {
                // Selecting the first item here also raises SelectionChanged, so the view model
                // learns of it at load.
                listView.SelectedItem = listView.Items[0];
                listView.Focus();
            };
        }

        private void listView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (DataContext is AdvancedOrdersViewModel viewModel)
            {
                // SelectedIndex is -1 when nothing is selected, and that value is passed on
                // unchanged.
                viewModel.SelectionChanged.Execute(listView.SelectedIndex);
            }
        }
    }
}
