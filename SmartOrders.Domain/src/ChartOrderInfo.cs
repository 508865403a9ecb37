/*
 * Bundles one order, the chart it is drawn on and the overlay object drawn for it; the constructor
 * is the only code that sets them.
 */
using SmartOrders.MT4;

namespace SmartOrders.Domain
{
	public class ChartOrderInfo
	{
		public Meta4Order Order { get; private set; }
		public ChartUIInfo Chart { get; private set; }
		public SmartOrders.Domain.Chart.ChartOrder Position { get; private set; }

		public ChartOrderInfo(Meta4Order order, ChartUIInfo chart, SmartOrders.Domain.Chart.ChartOrder position)
		{
			Order = order;
			Chart = chart;
			Position = position;
		}
	}
}
