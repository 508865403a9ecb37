/*
 * Announces a new commission rate for an instrument group, with optional sender and target
 * objects.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using SmartOrders.Config;

namespace SmartOrders.UI.Messages
{
    public class CommissionRateChangedMessage : ObservableObject
    {
        /// <summary>
        /// Leaves Sender and Target null; use the longer overloads when receivers must tell senders
        /// apart.
        /// </summary>
        public CommissionRateChangedMessage(InstrumentGroup instrumentGroup, decimal commissionRate)
        {
            InstrumentGroup = instrumentGroup;
            CommissionRate = commissionRate;
        }

        public CommissionRateChangedMessage(object sender, InstrumentGroup instrumentGroup, decimal commissionRate)
        {
            Sender = sender;
            InstrumentGroup = instrumentGroup;
            CommissionRate = commissionRate;
        }

        public CommissionRateChangedMessage(
            object sender, object target, InstrumentGroup instrumentGroup, decimal commissionRate)
        {
            Sender = sender;
            Target = target;
            InstrumentGroup = instrumentGroup;
            CommissionRate = commissionRate;
        }

        public object Sender { get; }

        public object Target { get; }

        /// <summary>
        /// Both values are fixed at construction because their setters are private.
        /// </summary>
        public InstrumentGroup InstrumentGroup { get; private set; }

        public decimal CommissionRate { get; private set; }
    }
}
