/*
 * Maps each hedge close priority (most profitable, least profitable, oldest or smallest first) to
 * a fixed Polish display label.
 */
namespace SmartOrders
{
    public static class HedgeClosePriorityExtensions
    {
        public static string GetDescription(this HedgeClosePriority hedgeClose)
        {
            switch (hedgeClose)
            {
                case HedgeClosePriority.MostProfitableFirst:
                    return "Najbardziej zyskowne najpierw";
                case HedgeClosePriority.LeastProfitableFirst:
                    return "Najmniej zyskowne najpierw";
                case HedgeClosePriority.OldestFirst:
                    return "Najstarsze najpierw";
                case HedgeClosePriority.SmallestFirst:
                    return "Najmniejsze najpierw";
                default:
                    // Any other value gets an empty label rather than its name.
                    return "";
            }
        }
    }
}
