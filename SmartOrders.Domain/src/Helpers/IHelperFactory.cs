/*
 * Declares one hook for registering helpers with an advanced orders manager.
 */
namespace SmartOrders.Domain.Helpers
{
    public interface IHelperFactory
    {
        void RegisterHelpers(IAdvancedOrdersManager aom);
    }
}
