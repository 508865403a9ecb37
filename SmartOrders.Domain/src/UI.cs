/*
 * Holds the notification manager and the charting component and initializes both with shared
 * dependencies. Notifications are initialized first, and this object is passed to Charting as its
 * IUI, which lets charting post order notifications through it.
 */
namespace SmartOrders.Domain
{
	public class UI : IUI
	{
		public INotificationManager Notifications { get; private set; }

		public ICharting Charting
		{
			get;
			private set;
		}

		public UI(INotificationManager notifications, ICharting charting)
		{
			this.Notifications = notifications;
			this.Charting = charting;
		}

		public void Initialize(IWindowManager windowManager, IWindowConfig mt4Config, IInstrumentInfoProvider instrumentProvider, IChartUpdateProvider chartProvider, IOrdersProvider ordersProvider, ICommandManager commandManager, ISOConfig soConfig)
		{
			Notifications.Initialize(windowManager, mt4Config);
			Charting.Initialize(windowManager, mt4Config, instrumentProvider, chartProvider, ordersProvider, commandManager, this, soConfig);
		}
	}
}
