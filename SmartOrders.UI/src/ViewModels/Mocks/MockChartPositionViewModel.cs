/*
 * Holds one chart position's display values as fixed strings and a Visibility, set once in the
 * constructor; private setters and no change notification mean nothing changes them afterwards.
 */
using System.Windows;

namespace SmartOrders.UI.ViewModels.Mocks
{
    class MockChartPositionViewModel
    {
        public string Order { get; private set; }
        public string ProfitInPips { get; private set; }
        public string ProfitInCcy { get; private set; }
        public Visibility IsDragDropVisible { get; private set; }

        public MockChartPositionViewModel()
        {
            Order = "#123432";
            ProfitInPips = "45.6";
            ProfitInCcy = "12345.43 PLN";
            IsDragDropVisible = Visibility.Visible;
        }		
    }
}
