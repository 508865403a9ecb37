/*
 * Holds one string, the update-info URI, set once at construction.
 */
namespace SmartOrders.SmartUpdate.Config
{
    public class LiveUpdateSettings
    {
        public LiveUpdateSettings(string updateInfoUri)
        {
            this.UpdateInfoUri = updateInfoUri;
        }

        public string UpdateInfoUri { get; private set; }
    }
}
