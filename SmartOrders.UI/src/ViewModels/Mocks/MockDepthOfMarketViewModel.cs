/*
 * Supplies a fixed five-row depth-of-market table built once in the constructor; the DepthOfMarket
 * property returns that same array instance on every read, not a copy.
 */
using SmartOrders.Config;

namespace SmartOrders.UI.ViewModels.Mocks
{
    public class MockDepthOfMarketViewModel
    {
        private DepthOfMarketRow[] depthOfMarket;

        public MockDepthOfMarketViewModel()
        {
            // The third row passes two extra constructor arguments and the last row has a zero
            // second price and zero second volume, so both row forms appear.
            depthOfMarket = new DepthOfMarketRow[]
            {
                new DepthOfMarketRow(1.34322M, 1.34343M, 2.4M, 0.6M),
                new DepthOfMarketRow(1.34321M, 1.34345M, 1.5M, 1.6M),
                new DepthOfMarketRow(1.34318M, 1.34349M, 0.7M, 5.6M, 5, DisplayDoMVolume.Lot),
                new DepthOfMarketRow(1.34317M, 1.34354M, 2.5M, 7.0M),
                new DepthOfMarketRow(1.34314M, 0.00000M, 11.5M, 0M)
            };
        }

        public DepthOfMarketRow[] DepthOfMarket { get { return depthOfMarket; } }
    }
}
