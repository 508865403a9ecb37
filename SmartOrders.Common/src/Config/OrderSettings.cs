/*
 * Immutable snapshot of order-handling preferences: confirmation switches, SL/TP and P/L units,
 * commission inclusion, hedging behaviour, close action, nested notification settings and the list
 * of order sizes. The constructor copies its ten arguments unchecked, so null references pass
 * straight through.
 */
using System.Collections.ObjectModel;

namespace SmartOrders.Config
{
    /// <summary>
    /// Stores information about the order settings.
    /// </summary>
    public sealed class OrderSettings
    {
        /// <summary>
        /// Gets a value indicating whether to confirm orders.
        /// </summary>
        public bool ConfirmOrders { get; private set; }

        /// <summary>
        /// Gets a value indicating whether to confirm close-all action.
        /// </summary>
        public bool ConfirmCloseAll { get; private set; }

        public NotificationSettings NotificationSettings { get; private set; }

        /// <summary>
        /// Only the reference is fixed. The ObservableCollection itself stays mutable and raises
        /// change notifications, and it is the caller's instance, so edits made through either
        /// reference are seen by both.
        /// </summary>
        public ObservableCollection<decimal> OrderSizes { get; private set; }

        public SlTpUnit SlTpUnit { get; private set; }

        public PLUnit PLUnit { get; private set; }

        public bool IncludeCommission { get; private set; }

        public HedgeClosePriority HedgeClosePriority { get; private set; }

        public bool PreventHedging { get; private set; }

        public CloseType CloseAction { get; private set; }

        /// <summary>
        /// The argument order differs from the property order: notificationSettings and orderSizes
        /// come last.
        /// </summary>
        public OrderSettings(
            bool confirmOrders, 
            bool confirmCloseAll, 
            SlTpUnit slTpUnit, 
            PLUnit plUnit, 
            bool includeCommission, 
            HedgeClosePriority hedgeClosePriority, 
            bool preventHedging, 
            CloseType closeAction,
            NotificationSettings notificationSettings,
            ObservableCollection<decimal> orderSizes)
        {
            ConfirmOrders = confirmOrders;
            ConfirmCloseAll = confirmCloseAll;
            SlTpUnit = slTpUnit;
            PLUnit = plUnit;
            IncludeCommission = includeCommission;
            HedgeClosePriority = hedgeClosePriority;
            PreventHedging = preventHedging;
            CloseAction = closeAction;
            NotificationSettings = notificationSettings;
            OrderSizes = orderSizes;
        }
    }
}
