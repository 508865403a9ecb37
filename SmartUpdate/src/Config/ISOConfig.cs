/*
 * Reloadable configuration contract exposing a version number and live-update settings.
 */
namespace SmartOrders.SmartUpdate.Config
{
    interface ISOConfig
    {
        int Version { get; }
        LiveUpdateSettings LiveUpdateSettings { get; }

        void Reload();
    }
}
