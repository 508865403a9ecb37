using Microsoft.Extensions.DependencyInjection;
using NLog;
using SmartOrders.Domain;
using SmartOrders.UI;
using SmartOrders.UI.Interfaces;
using System;

namespace SmartOrders
{
	/// <summary>
	/// Holds the service container built by Init. Container is null until Init runs.
	/// </summary>
	public static class Ioc
    {
        private static Logger log;
        private static IServiceProvider container;

		public static void Init()
		{
		    log = LogManager.GetCurrentClassLogger();

		    // All services are registered as scoped but resolved from the root provider, so each
		    // behaves as one shared instance for the life of this container.
		    var serviceCollection = new ServiceCollection();
			//подключаем интерфейсы и их представления
			
			serviceCollection.AddScoped<ICommandManager, CommandManager>();
		    serviceCollection.AddScoped<IQuoteAggregator, QuoteAggregator>();

		    serviceCollection.AddScoped<ISOConfig, SOConfig>();
		    serviceCollection.AddScoped<IWindowConfig, WindowConfig>();
		    serviceCollection.AddScoped<IWindowManager, WindowManager>();
           
			serviceCollection.AddScoped<IInstrumentInfoProvider, InstrumentInfoProvider>();
			serviceCollection.AddScoped<IDoMManager, DoMManager>();
			serviceCollection.AddScoped<IChartUpdateProvider, ChartUpdateProvider>();
			serviceCollection.AddScoped<IOrdersProvider, OrdersProvider>();
			serviceCollection.AddScoped<IAdvancedOrdersManager, AdvancedOrdersManager>();
		    serviceCollection.AddScoped<IWindowStateCache, WindowStateCache>();
		    serviceCollection.AddScoped<INewsManager, NewsManager>();

			serviceCollection.AddScoped<IUI, Domain.UI>();

		    serviceCollection.AddScoped<ILiveUpdater, LiveUpdater>();
			serviceCollection.AddScoped<INewsService, NewsService>();
		    serviceCollection.AddScoped<INotificationManager, NotificationManager>();
			serviceCollection.AddScoped<ICharting, Domain.Charting>();
			serviceCollection.AddScoped<IAdvancedOrdersConfig, AdvancedOrdersConfig>();
		    serviceCollection.AddScoped<IWindowFinder, WindowFinder>();

			container = serviceCollection.BuildServiceProvider();

		    log.Debug("Container registration:");
		    // Every registration is type-based, so ImplementationType is never null here.
		    foreach (var item in serviceCollection)
		    {
		        log.Debug("{0} -> {1}", item.ServiceType.ToString(), item.ImplementationType.ToString());
		    }
		}

        public static IServiceProvider Container => container;
	}
}
