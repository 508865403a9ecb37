/*
 * Carries a notification about advanced orders, built either from a sender alone or from dialog
 * text, caption and icon. The two constructors fill separate properties, so a sender-built message
 * has null Text and Caption, and a dialog-built one has a null Sender.
 */
using BelvaNex.Forex;
using BelvaNex.Forex.Windows.Controls;
using CommunityToolkit.Mvvm.ComponentModel;

namespace SmartOrders.Domain.Messages
{
    public class AdvancedOrderMessage : ObservableObject
    {
        public AdvancedOrderMessage(object sender)
        {
            Sender = sender;
        }

        public AdvancedOrderMessage(string text, string caption, BreDialogBoxIcon icon)
        {
            Icon = icon;
            Text = text;
            Caption = caption;
        }

        public object Sender { get; }
        public object Target { get; }

        public BreDialogBoxIcon Icon
        {
            get;
            set;
        }

        public string Text
        {
            get;
            set;
        }

        public string Caption
        {
            get;
            set;
        }


    }
}
