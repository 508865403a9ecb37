/*
 * Update outcomes stored in the config; FilesInUse means a target file was locked.
 */
namespace SmartOrders.SmartUpdate.Model
{
    public enum UpdateResult
    {
        None = -1,
        Success = 0,
        Failed = 1,
        FilesInUse = 2
    }
}
