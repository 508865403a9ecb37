/*
 * Carries one flag for the new EAEnabled state, fixed at construction.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace SmartOrders.UI.Messages
{
    public class EAEnabledChangedMessage : ObservableObject
    {
        public bool EAEnabled { get; private set; }

        public EAEnabledChangedMessage(bool eaEnabled)
        {
            EAEnabled = eaEnabled;
        }
    }
}
