/*
 * Declares chart tracking. IChartUpdateProvider accepts chart bounds and window counts and serves
 * IChartSink instances registered per ChartHandle. IChartInfo reports these as nullable values.
 * ICharting is initialised with the other managers and is then told about charts by raw IntPtr
 * handle.
 */
using SmartOrders.MT4;
using System;

namespace SmartOrders
{
    public interface IChartInfo
    {
        decimal? MinPrice { get; }
        decimal? MaxPrice { get; }
        int? WindowCount { get; }
    }

    /// <summary>
    /// Chart sink... only chart tag is required to keep implementation.
    /// </summary>
    public interface IChartSink : ISink
    {
        /// <summary>
        /// Bounds arrive as a min/max price pair, matching IChartInfo's MinPrice and MaxPrice.
        /// </summary>
        void OnChartBoundsChanged(ChartHandle chartHandle, decimal minPrice, decimal maxPrice);
        void OnChartWindowsChanged(ChartHandle chartHandle, int windowCount);
    }

    public interface IChartUpdateProvider : IManager<ChartHandle, IChartSink>, IDisposable
    {
        void UpdateChartBounds(ChartHandle chartHandle, decimal minPrice, decimal maxPrice);
        void UpdateChartWindows(ChartHandle chartHandle, int windowCount);

        /// <summary>
        /// Looks charts up by IntPtr rather than ChartHandle, unlike the update methods.
        /// </summary>
        IChartInfo GetChartInfo(IntPtr chartHandle);
    }

    public interface ICharting : IDisposable
    {
        void Initialize(IWindowManager windowManager, IWindowConfig mt4Config, IInstrumentInfoProvider instrumentProvider, IChartUpdateProvider chartProvider, IOrdersProvider ordersProvider, ICommandManager commandManager, IUI ui, ISOConfig soConfig);
        void RegisterChart(IntPtr chartHandle, string instrumentName);
        void UnregisterChart(IntPtr chartHandle);

        void ConfigUpdated();
    }

}
