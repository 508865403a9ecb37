/*
 * Immutable pair of notification values, set once by the constructor: whether notifications are
 * switched on and which window location to use.
 */
#nullable enable
namespace SmartOrders.Config
{
    /// <summary>
    /// Stores information about notification window.
    /// </summary>
    public class NotificationSettings
    {
        public WindowLocationID WindowLocation { get; private set; }
        public bool IsNotificationChecked { get; private set; }

        public NotificationSettings(bool isNotificationChecked, WindowLocationID myWindowLocation)
        {
            WindowLocation = myWindowLocation;
            IsNotificationChecked = isNotificationChecked;
        }

    }
}
