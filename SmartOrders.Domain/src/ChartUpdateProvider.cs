/*
 * Keeps the last known price bounds and window count for each chart handle, and notifies the sinks
 * registered for that chart when either changes. Both update methods check the handle, lock the
 * shared mutex, create an info entry on first use, store the values and call the sinks while still
 * holding the lock. GetChartInfo reads under the same lock.
 */
using NLog;
using System;
using System.Collections.Generic;

namespace SmartOrders.Domain
{
    public class ChartUpdateProvider : KeyedManagerBase<ChartHandle, IChartSink>, IChartUpdateProvider
    {
        static NLog.Logger log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Keyed by the raw window handle, while sinks are keyed by the ChartHandle itself.
        /// </summary>
        Dictionary<IntPtr, ChartInfo> infoByHandle;

        public ChartUpdateProvider()
            : base()
        {
            this.infoByHandle = new Dictionary<IntPtr, ChartInfo>();
        }

        /// <summary>
        /// Throws for a null handle or a zero window handle; minPrice and maxPrice are stored as
        /// given, with no check on their order.
        /// </summary>
        public void UpdateChartBounds(ChartHandle chartHandle, decimal minPrice, decimal maxPrice)
        {
            if (chartHandle == null)
                throw new ArgumentNullException("chartHandle is null");

            if (chartHandle.Handle == IntPtr.Zero)
                throw new ArgumentException("chartHandle is null");

            lock (mutex)
            {
                CheckIfDisposed();
                CheckDictionaryKey(chartHandle.Handle);

                this.infoByHandle[chartHandle.Handle].MinPrice = minPrice;
                this.infoByHandle[chartHandle.Handle].MaxPrice = maxPrice;

                // Sinks run inside the lock, so another thread calling into this provider waits
                // until every sink has returned.
                sinkHelper.CallAllSinksForKey(chartHandle, (s) => s.OnChartBoundsChanged(chartHandle, minPrice, maxPrice), "OnChartBoundsChanged", true);
            }
        }
        public void UpdateChartWindows(ChartHandle chartHandle, int windowCount)
        {
            if (chartHandle == null)
                throw new ArgumentNullException("chartHandle is null");

            if (chartHandle.Handle == IntPtr.Zero)
                throw new ArgumentException("chartHandle is null");

            lock (mutex)
            {
                CheckIfDisposed();
                CheckDictionaryKey(chartHandle.Handle);

                this.infoByHandle[chartHandle.Handle].WindowCount = windowCount;

                sinkHelper.CallAllSinksForKey(chartHandle, (s) => s.OnChartWindowsChanged(chartHandle, windowCount), "OnChartWindowsChanged", true);
            }
        }

        /// <summary>
        /// Creates an empty entry so the first update for a chart needs no separate registration;
        /// the caller must hold the mutex.
        /// </summary>
        void CheckDictionaryKey(IntPtr key)
        {    
            if(!infoByHandle.ContainsKey(key))
                infoByHandle[key] = new ChartInfo();
        }
        public IChartInfo GetChartInfo(IntPtr chartHandle)
        {
            lock (mutex)
            {
                // Unknown charts get the shared Empty instance, whose properties are all null.
                if(!infoByHandle.ContainsKey(chartHandle))
                    return ChartInfo.Empty;

                return infoByHandle[chartHandle];
            }
        }
    }

    public class ChartInfo : IChartInfo
    {
        public static readonly ChartInfo Empty = new ChartInfo();

        public decimal? MinPrice { get; set; }
        public decimal? MaxPrice { get; set; }
        public int? WindowCount { get; set; }
    }
}
