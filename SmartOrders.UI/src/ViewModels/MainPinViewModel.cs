/*
 * View model for an instrument panel pinned onto a chart. It receives the same sink callbacks as
 * the MDI panel and adds three things: a header that collapses to zero width, a calculator opened
 * in a pinned host window, and a command that undocks and redocks the chart. Two fields carry the
 * calculator state. calculatorWindowHost is non-null once a calculator has been opened.
 * shouldShowCalculator holds a request that came in while the view was collapsed, until the next
 * expand. GetInstrumentState records both, so unpinning, saving or restoring keeps the calculator
 * visible.
 */
using CommunityToolkit.Mvvm.Input;
using BelvaNex.Forex;
using DoM.ProxyBridge.Data;
using NLog;
using SmartOrders.Config;
using SmartOrders.UI.Views;
using SmartOrders.Windows;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;

namespace SmartOrders.UI.ViewModels
{
    public class MainPinViewModel : MainViewModelBase, IInstrumentSink
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        protected bool viewExpanded;
        protected Visibility viewVisibility;
        private double headerWidth;
        private bool shouldShowCalculator;
        /// <summary>
        /// Header width while expanded; ShowCalculator's expanded offsets are separate constants.
        /// </summary>
        private const double ExpandedHeaderWidth = 207;
        private const double CollapsedHeaderWidth = 0;

        /// <summary>
        /// Collapsing or unpinning closes this host without clearing the field, so a non-null value
        /// can mean "reopen on the next expand".
        /// </summary>
        private PinnedWpfWindowHost calculatorWindowHost;
        /// <summary>
        /// Zero means the chart is docked. Otherwise this is the handle returned by UndockChart,
        /// used to dock the chart back.
        /// </summary>
        private nint parent;

        public MainPinViewModel(string instrumentName,
                nint chartHandle,
                IInstrumentInfoProvider instrumentProvider,
                IWindowManager windowManager,
                ISOConfig soconfig,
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
                soconfig,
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
            log.Debug("Creating pin window vm");
            // The panel starts visible and expanded with the full header width, and no calculator
            // is open.
            UndockChartCommand = new RelayCommand(OnUndockChartCommand);
            ViewVisibilityChanged = new RelayCommand(OnViewVisibilityChanged);
            ViewVisibility = Visibility.Visible;
            ViewExpanded = true;
            HeaderWidth = ExpandedHeaderWidth;
            calculatorWindowHost = null;

            log.Debug("Registering for updates");
            // Registration is done after all view state is initialised, so early callbacks see the
            // final defaults.
            instrumentProvider.Register(instrumentName, this, true);
            log.Debug("Pin window vm created");
        }

        public RelayCommand UndockChartCommand
        {
            get;
            private set;
        }

        public RelayCommand ViewVisibilityChanged
        {
            get;
            private set;
        }

        public override bool ViewExpanded
        {
            get { return viewExpanded; }
            set
            {
                // Notification is raised only on a real change, so assigning the same value again
                // does not refresh bindings.
                if (viewExpanded != value)
                {
                    viewExpanded = value;
                    RaisePropertyChanged(() => ViewExpanded);
                }
            }
        }

        public Visibility ViewVisibility
        {
            get { return viewVisibility; }
            set
            {
                if (viewVisibility != value)
                {
                    viewVisibility = value;
                    RaisePropertyChanged(() => ViewVisibility);
                }
            }
        }

        public double HeaderWidth
        {
            get { return headerWidth; }
            set
            {
                if (headerWidth != value)
                {
                    headerWidth = value;
                    RaisePropertyChanged(() => HeaderWidth);
                }
            }
        }

        private double CalculatorHeight
        {
            get
            {
                OperatingSystem os = Environment.OSVersion;
                // Windows NT with a major version of 5 or lower gets fixed heights of 237 or 216.
                // Other systems get 259 or 238 (289 − 30 and 268 − 30). Visible DoM adds 21 in
                // both cases.
                if (os.Platform == PlatformID.Win32NT && os.Version.Major <= 5)
                {
                    return domVisibility == Visibility.Visible ? 237 : 216;
                }

                return domVisibility == Visibility.Visible ? 289 - 30 : 268 - 30;
            }
        }

        public void OnPriceChanged(string instrumentName, decimal bid, decimal ask, decimal spread, decimal marginRequired)
        {
            BidPrice = bid;
            AskPrice = ask;
            PriceSpread = spread;
            // The calculator is enabled only once at least one price has arrived, so it opens with
            // real bid and ask values.
            IsCalculatorEnabled = true;
        }

        public void OnInfoChanged(InstrumentInfo info)
        {
            DayHighPrice = info.HighDayPrice;
            DayLowPrice = info.LowDayPrice;
            InstrumentName = info.InstrumentName;
            MinLots = info.MinLots;

            SetInstrumentInfo(info);
        }

        protected void OnViewVisibilityChanged()
        {
            // Any open calculator is closed first, so that on expand it can be recreated at the
            // position for the current layout.
            if (calculatorWindowHost != null) calculatorWindowHost.Close();
            if (ViewExpanded)
            {
                HeaderWidth = ExpandedHeaderWidth;
                ViewVisibility = Visibility.Visible;
                // The calculator reopens if one existed before the collapse or if a restore
                // deferred it. For example, a state restored collapsed with ShowCalculator set
                // stores true in the flag, and the first expand shows the calculator and clears
                // the flag.
                if (calculatorWindowHost != null
                        || shouldShowCalculator)
                {
                    ShowCalculator();
                    shouldShowCalculator = false;
                }
            }
            else
            {
                HeaderWidth = CollapsedHeaderWidth;
                ViewVisibility = Visibility.Collapsed;
            }
        }

        public override void SetInstrumentState(InstrumentState instrumentState)
        {
            base.SetInstrumentState(instrumentState);
            // Visibility and header width follow the saved expanded flag. ViewExpanded itself is
            // not assigned here.
            ViewVisibility = instrumentState.ViewExpanded ? Visibility.Visible : Visibility.Collapsed;
            HeaderWidth = instrumentState.ViewExpanded ? ExpandedHeaderWidth : CollapsedHeaderWidth;
            if (instrumentState.ShowCalculator)
            {
                if (instrumentState.ViewExpanded)
                {
                    ShowCalculator();
                }
                else
                {
                    // A calculator cannot be placed over a collapsed header, so the request waits
                    // for OnViewVisibilityChanged.
                    shouldShowCalculator = true;
                }
            }
        }

        protected override InstrumentState GetInstrumentState()
        {
            InstrumentState instrumentState = base.GetInstrumentState();
            // A pending request counts as shown, so a collapsed panel keeps its calculator through
            // a save and restore.
            instrumentState.ShowCalculator = (calculatorWindowHost != null || shouldShowCalculator);
            return instrumentState;
        }

        protected override void OnPinCommand()
        {
            // The state is captured before the calculator closes, so the unpinned window receives
            // ShowCalculator as true.
            windowManager.UnpinWindow(instrumentName, chartHandle, GetInstrumentState());
            if (calculatorWindowHost != null ) calculatorWindowHost.Close();
        }

        protected override void OnCalculatorCommand()
        {
            // This toggles the calculator. Failures, including the ArgumentNullException that
            // ShowCalculator throws when the instrument has no settings entry, are only logged at
            // debug level.
            try
            {
                if (calculatorWindowHost == null)
                {
                    ShowCalculator();
                }
                else
                {
                    calculatorWindowHost.Close();
                    // The field is cleared so that the next command opens a new calculator rather
                    // than closing again.
                    calculatorWindowHost = null;
                }
            }
            catch (Exception ex)
            {
                log.Debug(ex.Message);
            }
        }

        public void OnAggregationChanged(decimal totalPosition, decimal totalPL, decimal totalPLWithCommission, decimal totalPipsPL, decimal totalPipsPLWithCommission, decimal totalAverage, decimal balance)
        {
            // The balance argument is dropped; only the six totals are forwarded.
            SetAggregationValues(totalPosition,
                                 totalPL,
                                 totalPLWithCommission,
                                 totalPipsPL,
                                 totalPipsPLWithCommission,
                                 totalAverage);
        }

        protected virtual void OnUndockChartCommand()
        {
            // The same command toggles between the two states. If UndockChart throws, parent stays
            // zero, so the next invocation tries to undock again.
            if (parent == IntPtr.Zero)
            {
                try
                {
                    parent = windowManager.UndockChart(instrumentName, chartHandle);
                    log.Debug("New parent: " + parent.ToString());
                }
                catch (Exception ex)
                {
                    log.DumpExceptionError("", ex, true);
                }
            }
            else
            {
                //forcing dock to last known parent
                windowManager.DockChart(instrumentName, chartHandle, parent);
                // Reset so that the next command undocks again.
                parent = IntPtr.Zero;
            }
        }

        [ExcludeFromCodeCoverage]
        public override string ToString()
        {
            return string.Format("PinVM [{0}]", chartHandle);
        }

        #region Depth of Market

        public void OnDepthOfMarketChanged(OrderBookPacket orderBook)
        {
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
            // The state is saved while the calculator host is still set, so ShowCalculator is
            // recorded before the host closes.
            SaveWindowState(true);
            instrumentInfoProvider.Unregister(instrumentName, this);
            if (calculatorWindowHost != null) calculatorWindowHost.Close();
            base.Cleanup();
        }

        private void ShowCalculator()
        {
            // The height depends on the OS version and on whether the DoM is visible.
            CalculatorView calculatorView = new CalculatorView(CalculatorHeight);
            InstrumentSettings instrumentSettings = null;
            // Settings must exist for this exact instrument name; otherwise nothing is created and
            // the caller sees the exception.
            if (!soConfig.InstrumentsSettings.TryGetValue(instrumentName, out instrumentSettings))
                throw new ArgumentNullException("instrumentSettings");
            // The calculator is seeded with the current bid, ask and size, and receives this view
            // model as an argument.
            calculatorView.SetViewModel(new CalculatorViewModel(
                instrumentName,
                BidPrice,
                AskPrice,
                Size,
                instrumentSettings,
                instrumentInfoProvider,
                quoteAggregator,
                this));

            if (ViewExpanded)
            {
                int extraOffsetX = 5;
                // Expanded layout: only the 210 part is passed through DpiHelper.ScaleX, then the
                // fixed 5 is added back; y stays at an unscaled 18.
                int offsetX = 215 - extraOffsetX;
                int y = 18;
                DpiHelper.ScaleX(ref offsetX);
                int x = extraOffsetX + offsetX;
                calculatorWindowHost = WindowHostBase.CreatePinWindow(instrumentName, x, y, 0, 0, chartHandle, calculatorView) as PinnedWpfWindowHost;
            }
            else
            {
                // Collapsed layout: x is an unscaled 5, and y is 18 plus the 25 offset after
                // DpiHelper.ScaleY, placing the calculator below the header instead of beside it.
                int x = 5;
                int headerOffsetY = 18;
                int collapsedOffsetY = 25;
                DpiHelper.ScaleY(ref collapsedOffsetY);
                int y = headerOffsetY + collapsedOffsetY;
                calculatorWindowHost = WindowHostBase.CreatePinWindow(instrumentName, x, y, 0, 0, chartHandle, calculatorView) as PinnedWpfWindowHost;
            }
            // The new host is brought to the front so it is not left behind other pinned windows
            // on the chart.
            calculatorWindowHost.MoveToFront();
        }
    }
    //end of class
}
