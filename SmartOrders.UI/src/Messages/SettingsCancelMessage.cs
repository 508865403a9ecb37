/*
 * Holds no data; receiving the message is itself the signal.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace SmartOrders.UI.Messages
{
    internal class SettingsCancelMessage
    {
        public SettingsCancelMessage()
        {
        }
    }
}
