/*
 * Carries a new contract size and its sender; the size argument comes first and is stored as
 * ContractSize.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace SmartOrders.UI.Messages
{
    public class SizeChangedMessage : ObservableObject
    {
        public decimal ContractSize { get; private set; }

        public SizeChangedMessage(decimal size, object sender)
        {
            Sender = sender;
            ContractSize = size;
        }

        public object Sender { get; }
    }
}
