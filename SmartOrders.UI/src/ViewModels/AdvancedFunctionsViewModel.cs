/*
 * Saves the advanced order options when the Save command runs. The steps run in a fixed order:
 * save all orders, broadcast that no unsaved changes remain, tell the orders view model that
 * saving has finished, then send an information dialog for the owning panel to display.
 */
using System;
using System.Windows;
using NLog;
using CommunityToolkit.Mvvm.Input;
using SmartOrders.UI.Messages;
using BelvaNex.Forex.Windows.Controls;
using CommunityToolkit.Mvvm.Messaging;

namespace SmartOrders.UI.ViewModels
{
    public class AdvancedFunctionsViewModel : ViewModel
    {
        public RelayCommand Save { get; private set; }

        /// <summary>
        /// The orders view model that owns the data. It is also asked for the InternalId that the
        /// confirmation dialog is sent to.
        /// </summary>
        AdvancedOrdersViewModel advancedOrders;

        private static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

        public AdvancedFunctionsViewModel(AdvancedOrdersViewModel advancedOrdersViewModel)
        {
            advancedOrders = advancedOrdersViewModel;
            Save = new RelayCommand(OnSave);
        }

        public void SaveAllOrders()
        {
            advancedOrders.SaveAllOrders();
        }

        protected void OnSave()
        {
            SaveAllOrders();
            // Sending false broadcasts to every ContentChangedMessage recipient that the content
            // now matches what was saved.
            SendContentChanged(false);
            advancedOrders.SaveAllExecuted();

            PresentConfirmation();
            log.Debug("ConfirmMessage has been sent.");
        }

        private void PresentConfirmation()
        {
            string message = "Zapisano zmiany w opcjach zaawansowanych.";
            // A null callback means no handler runs when the user closes the dialog.
            var messageBox = new MDialogMessage(message, (Action<MessageBoxResult>)null);
            messageBox.Icon = BreDialogBoxIcon.Information;
            messageBox.Caption = "Zapisanie zmian";

            // Shown by the panel that opened this window, which receives dialogs on its InternalId.
            WeakReferenceMessenger.Default.Send(messageBox, advancedOrders.InternalId);
        }
    }
}
