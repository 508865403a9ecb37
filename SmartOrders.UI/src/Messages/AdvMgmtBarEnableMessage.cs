/*
 * Carries one enabled flag, set only at construction, for a receiver to read.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace SmartOrders.UI.Messages
{
    public class AdvMgmtBarEnableMessage : ObservableObject
    {
        public bool IsEnabled { get; private set; }

        public AdvMgmtBarEnableMessage(bool enabled)
        {
            IsEnabled = enabled;
        }
    }
}
