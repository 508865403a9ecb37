/*
 * View model for an instrument panel inside a host window. It registers itself with the instrument
 * info provider as an IInstrumentSink, so price, instrument info, aggregation and order-book
 * callbacks are copied into the bindable properties of MainViewModelBase. The constructor
 * registers the sink. Cleanup saves the window state, unregisters the sink and then runs the base
 * cleanup. The pin command passes the chart and window handles to the window manager, together
 * with the current instrument state.
 */
using CommunityToolkit.Mvvm.Input;
using BelvaNex.Forex;
using DoM.ProxyBridge.Data;
using NLog;
using SmartOrders.Config;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;

namespace SmartOrders.UI.ViewModels
{
    public class MainMdiViewModel : MainViewModelBase, IInstrumentSink
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Window handle kept only so that pinning can pass it to the window manager along with the
        /// chart handle.
        /// </summary>
        private readonly nint windowHandle;

        public MainMdiViewModel(string instrumentName,
                nint chartHandle,
                nint windowHandle,
                IInstrumentInfoProvider instrumentProvider,
                IWindowManager windowManager,
                ISOConfig soConfig,
                IWindowConfig windowConfig,
                ISubscriber subscriber,
                ICommandManager commandManager,
                IUI ui,
                IOrdersProvider ordersProvider,
                IAdvancedOrdersManager ordersManager,
                IWindowStateCache windowStateCache,
                IQuoteAggregator quoteAggregator,
                INewsManager newsManager,
                INewsService newsService)
            : base(instrumentName,
                chartHandle,
                instrumentProvider,
                windowManager,
                soConfig,
                windowConfig,
                subscriber,
                commandManager,
                ui,
                ordersProvider,
                ordersManager,
                windowStateCache,
                quoteAggregator,
                newsManager,
                newsService)
        {
            this.windowHandle = windowHandle;

            // A five-element placeholder; each accepted order-book update replaces the whole array
            // with the converter's output.
            DepthOfMarket = new DepthOfMarketRow[5];

            log.Debug("MainMdiViewModel ctor");
            // Registration comes last in the constructor, so that windowHandle and DepthOfMarket
            // are already assigned when callbacks reach this sink.
            instrumentProvider.Register(instrumentName, this, true);
            log.Debug("MainMdiViewModel ctor after register");
        }

        /// <summary>
        /// A plain auto-property that raises no change notification; only SetInstrumentState writes
        /// it here.
        /// </summary>
        public override bool ViewExpanded
        {
            get;
            set;
        }

        protected override void OnPinCommand()
        {
            windowManager.PinWindow(instrumentName, chartHandle, windowHandle, GetInstrumentState());
        }
        /// <summary>
        /// The calculator command does nothing in this view.
        /// </summary>
        protected override void OnCalculatorCommand()
        {
        }

        /// <summary>
        /// The callback's instrumentName and marginRequired arguments are not used.
        /// </summary>
        public void OnPriceChanged(string instrumentName, decimal bid, decimal ask, decimal spread, decimal marginRequired)
        {
            BidPrice = bid;
            AskPrice = ask;
            PriceSpread = spread;
        }

        public void OnInfoChanged(InstrumentInfo info)
        {
            DayHighPrice = info.HighDayPrice;
            DayLowPrice = info.LowDayPrice;
            InstrumentName = info.InstrumentName;
            MinLots = info.MinLots;

            SetInstrumentInfo(info);
        }

        /// <summary>
        /// The balance argument is dropped; only the six totals reach the base class.
        /// </summary>
        public void OnAggregationChanged(decimal totalPosition, decimal totalPL, decimal totalPLWithCommission, decimal totalPipsPL, decimal totalPipsPLWithCommission, decimal totalAverage, decimal balance)
        {
            SetAggregationValues(totalPosition, totalPL, totalPLWithCommission, totalPipsPL, totalPipsPLWithCommission, totalAverage);
        }

        public override void SetInstrumentState(InstrumentState instrumentState)
        {
            base.SetInstrumentState(instrumentState);
            // The base state is applied first, then the expanded flag is taken from the same state
            // object.
            ViewExpanded = instrumentState.ViewExpanded;
        }

        [ExcludeFromCodeCoverage]
        public override string ToString()
        {
            return string.Format("MdiVM [{0}]", chartHandle);
        }

        #region Depth of Market

        public void OnDepthOfMarketChanged(OrderBookPacket orderBook)
        {
            // Order-book packets are ignored until both the instrument info and the converter
            // exist.
            if (instrumentInfo != null && domConverter != null)
            {
                DepthOfMarket = domConverter.Convert(orderBook);
            }
        }

        public void OnSubcribedDoMInstrument()
        {
            // auto expand dom if user pressed to see it
            if (DoMIsTurnedOn && !DoMIsExpanded)
            {
                AutoExpandDoM(true);
            }
        }

        public void OnUnsuscribedDoMInstrument(bool connectionFailed)
        {
            // auto collapse dom if user pressed to hide it 
            // or if connection failed during subscribe
            if (!DoMIsTurnedOn && DoMIsExpanded || connectionFailed)
            {
                AutoExpandDoM(false);
            }
        }

        #endregion

        public override void Cleanup()
        {
            // The state is saved before unregistering, so it is captured while the view model is
            // still fully set up.
            SaveWindowState(false);
            instrumentInfoProvider.Unregister(instrumentName, this);
            base.Cleanup();
        }
    }
    //end of MainMdiViewModel
}
