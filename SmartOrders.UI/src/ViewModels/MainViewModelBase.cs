/*
 * Runs one chart's trading panel: it holds quote, position and order-form values as bindable
 * properties, and it turns Buy, Sell, pending and close clicks into calls on an OrderSender. It
 * keeps the returned command ids so that OnCommandResult and OnOrdersUpdated can move a
 * CommandProcessKeeper and re-enable the order buttons. Outside events reach the panel in several
 * ways: orders-manager events, the command and order sinks, a one-second timer and
 * WeakReferenceMessenger messages, some of them scoped by InternalId. Static enable flags are
 * shared by every panel, so an open settings, advanced-functions or news-archive window turns
 * those buttons off everywhere. Members that name the instrument rely on SetInstrumentInfo having
 * run, and Cleanup stops the timer and removes the event, command-manager and messenger
 * registrations.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using BelvaNex.Forex.Windows.Controls;
using DoM.ProxyBridge.Data.Enums;
using NLog;
using SmartOrders.CommandResults;
using SmartOrders.Config;
using SmartOrders.Data;
using SmartOrders.MT4;
using SmartOrders.UI.Converters;
using SmartOrders.UI.Messages;
using SmartOrders.UI.Model;
using SmartOrders.UI.Views.WindowsControls;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace SmartOrders.UI.ViewModels
{
    /// <summary>
    /// Base view-model for one chart's trading panel. It receives command results and order updates
    /// through the sink interfaces and tracks the command ids it sent in "commands", so it only
    /// reacts to its own results.
    /// </summary>
    public abstract class MainViewModelBase : ViewModel, ICommandSink, ISink, IOrderSink
    {
        /// <summary>
        /// Backing fields for the bound quote values. Zero is the starting state, and
        /// FormattedBidPrice and FormattedAskPrice treat a price that is not positive as no quote
        /// and show it as empty text.
        /// </summary>
        protected decimal bidPrice = 0m;
        protected decimal askPrice = 0m;
        protected decimal priceSpread = 0;
        protected decimal dayLowPrice = 0m;
        protected decimal dayHighPrice = 0m;
        /// <summary>
        /// Aggregated position figures, written through SetAggregationValues. totalPL holds either
        /// money or a pip figure depending on plUnit, and FormattedTotalPL reads plUnit to pick the
        /// format.
        /// </summary>
        protected decimal totalPL = 0m;
        protected decimal totalPosition = 0m;
        protected decimal totalAverage = 0m;
        /// <summary>
        /// Entry prices typed in for pending orders. Zero means nothing was entered, and
        /// OnBidCommand and OnOfferCommand then return without sending anything.
        /// </summary>
        protected decimal bidPendingPrice = 0m;
        protected decimal offerPendingPrice = 0m;
        /// <summary>
        /// Lot size for the next order. The Size setter refuses zero, and the constructor seeds it
        /// from the first order size, or 1 lot when the list is empty.
        /// </summary>
        protected decimal size;
        private int lotSizeFractionPlaces;
        /// <summary>
        /// Stop-loss and take-profit distances in the unit held by sltpUnit. Null means the box is
        /// empty, and the order methods then send 0 through GetValueOrDefault.
        /// </summary>
        protected int? stopLoss = null;
        protected int? takeProfit = null;
        protected Visibility slBoxVisibility;
        protected Visibility tpBoxVisibility;
        protected Visibility domVisibility;
        protected Visibility domItemsVisibility;
        protected bool slIsChecked;
        protected bool tpIsChecked;
        protected bool domIsExpanded;
        /// <summary>
        /// Per-panel copies of the shared window-button state. Their property setters also write
        /// the static flags further down, so the panel and the static value change together.
        /// </summary>
        protected bool windowSettingsEnabled;
        protected bool advancedFunctionsEnabled;
        protected bool newsArchiveEnabled;
        protected string instrumentName;
        protected InstrumentInfo instrumentInfo;

        /// <summary>
        /// The two choices shown in the pending-type selector. The constructor fills it with Limit
        /// and Stop, and PendingType starts as the Limit entry.
        /// </summary>
        protected List<PendingOrderTypeViewModel> pendingTypesList;
        protected PendingOrderTypeViewModel pendingType;

        /// <summary>
        /// Rows for the depth-of-market grid. Each update replaces the whole array, and the setter
        /// raises a change only when a different array reference is assigned.
        /// </summary>
        protected DepthOfMarketRow[] depthOfMarket;
        /// <summary>
        /// Entries for the close drop-down. InitCloseTypes builds them only after instrument info
        /// is set, because two of the names include the instrument name.
        /// </summary>
        protected CloseItem[] closeTypes;
        protected CloseType defaultCloseType;
        /// <summary>
        /// Size validity, combined into the IsBuyEnabled and IsSellEnabled getters. isBuyEnabled
        /// and isSellEnabled hold only the hedging lock, so a button is usable only when both parts
        /// are true.
        /// </summary>
        protected bool isSizeValid;
        protected bool isSellEnabled;
        protected bool isBuyEnabled;
        protected bool isCalculatorEnabled;

        /// <summary>
        /// Pip position relative to the decimal point, negative for instruments with fractional
        /// digits. SetViewModelProperties sets it, and SetAggregationValues scales pip P/L with the
        /// configured value.
        /// </summary>
        protected int pipPosition;
        protected int digits;
        protected SlTpUnit sltpUnit;
        protected PLUnit plUnit;
        /// <summary>
        /// Lower bound applied to a restored Size in SetInstrumentState. Within this class only the
        /// MinLots property writes it, so it stays 0 until that property is set.
        /// </summary>
        protected decimal minLots;

        /// <summary>
        /// Selects the with-commission or without-commission totals in SetAggregationValues. It is
        /// copied from the order settings at construction and again on every settings update.
        /// </summary>
        private bool includeCommission;

        private string uniqueName = Guid.NewGuid().ToString();

        /// <summary>
        /// Instrument name joined to a fresh GUID, so two panels on the same instrument still get
        /// different tokens. It is used as the messenger token for dialogs, window messages and
        /// active-order counts.
        /// </summary>
        public readonly string InternalId;

        protected readonly IInstrumentInfoProvider instrumentInfoProvider;
        protected readonly IWindowManager windowManager;
        protected readonly ISOConfig soConfig;
        protected readonly IWindowConfig windowConfig;
        protected readonly ISubscriber subscriber;
        protected readonly ICommandManager commandManager;
        protected readonly IUI ui;
        protected readonly IOrdersProvider ordersProvider;
        protected readonly IAdvancedOrdersManager ordersManager;
        protected readonly IWindowStateCache windowStateCache;
        protected readonly IQuoteAggregator quoteAggregator;
        protected readonly INewsManager newsManager;
        protected readonly INewsService newsService;
        /// <summary>
        /// Key into windowStateCache. SaveWindowState looks up this panel's cached state by this
        /// handle.
        /// </summary>
        protected readonly IntPtr chartHandle;
        /// <summary>
        /// Built in SetInstrumentInfo only when settings exist for the instrument. Otherwise it
        /// keeps its previous value, which is null before the first such call.
        /// </summary>
        protected DoMConverter domConverter;

        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// These are static, so every panel in the process shares them. The enable-property setters
        /// write them, and a new panel reads them in its constructor to start with buttons that
        /// match the windows already open.
        /// </summary>
        protected static bool isSettingsButtonEnabled = true;
        protected static bool isAdvancedFunctionsButtonEnabled = true;
        protected static bool isNewsArchiveEnabled = true;

        /// <summary>
        /// Created with this panel as its first argument. It returns the command ids that the order
        /// methods store in commands.
        /// </summary>
        private readonly Model.OrderSender orderSender;
        /// <summary>
        /// A cloned copy of the UI culture's number format with a space as the group separator. It
        /// is used only by FormattedMarginRequired.
        /// </summary>
        private NumberFormatInfo moneyFormat;
        /// <summary>
        /// Choices for the size box. ReloadOrderSizes rebuilds this one instance in place rather
        /// than assigning a new collection.
        /// </summary>
        private ObservableCollection<decimal> orderSizes;
        /// <summary>
        /// The dispatcher of the thread that built the panel. The orders-manager handlers post
        /// their work through it.
        /// </summary>
        protected readonly Dispatcher uiDispatcher;

        /// <summary>
        /// Ids of commands this panel sent that have not yet been answered. OnCommandResult removes
        /// each matching id and passes the remaining count to the keeper.
        /// </summary>
        protected HashSet<int> commands;
        /// <summary>
        /// Set only inside AutoExpandDoM. It tells OnDepthOfMarketIsExpandedChanged to skip
        /// subscribing and unsubscribing.
        /// </summary>
        private bool autoExecute;
        public bool DoMIsTurnedOn { get; set; }
        /// <summary>
        /// Records whether a sent order is still in progress. OnOrderSend, OnCommandCompleted and
        /// OnOrdersUpdated update it, and the market-order guards and OnOrdersUpdated read it.
        /// </summary>
        private CommandProcessKeeper commandProcessKeeper;

        /// <summary>
        /// Last expert-enabled value seen by the timer. It starts false, so the first tick that
        /// finds experts enabled sends a fresh count message.
        /// </summary>
        private bool eaEnabled;
        /// <summary>
        /// Polling timer created and started in the constructor and stopped in Cleanup.
        /// </summary>
        private DispatcherTimer eaEnabledTimer;
        public RelayCommand BuyCommand { get; protected set; }
        public RelayCommand SellCommand { get; protected set; }
        public RelayCommand<CloseType> CloseCommand { get; protected set; }
        public RelayCommand PinCommand { get; protected set; }
        public RelayCommand BidCommand { get; protected set; }
        public RelayCommand OfferCommand { get; protected set; }
        public RelayCommand ArchiveCommand { get; protected set; }
        public RelayCommand CalculatorCommand { get; protected set; }
        public RelayCommand SettingsCommand { get; protected set; }
        public RelayCommand AdvancedFunctionsCommand { get; protected set; }
        public RelayCommand<object> StopLossCheckChanged { get; protected set; }
        public RelayCommand<object> TakeProfitCheckChanged { get; protected set; }
        public RelayCommand DepthOfMarketIsExpandedChanged { get; protected set; }

        /// <summary>
        /// Each derived panel supplies the pin and calculator actions. The base class only wires
        /// them to PinCommand and CalculatorCommand.
        /// </summary>
        protected abstract void OnPinCommand();

        protected abstract void OnCalculatorCommand();

        /// <summary>
        /// Registers with the command manager and orders provider, hooks the orders-manager events
        /// and messenger channels, and creates the commands before setting the initial form state.
        /// instrumentInfo is still null here, so the starting order sizes come from configuration
        /// alone, and SetInstrumentInfo rebuilds them later.
        /// </summary>
        public MainViewModelBase(string instrumentName, IntPtr chartHandle, IInstrumentInfoProvider instrumentInfoProvider,
            IWindowManager windowManager, ISOConfig soConfig, IWindowConfig windowConfig, ISubscriber subscriber,
            ICommandManager commandManager, IUI ui, IOrdersProvider ordersProvider, IAdvancedOrdersManager orderManager,
            IWindowStateCache windowStateCache, IQuoteAggregator quoteAggregator, INewsManager newsManager, INewsService newsService)
        {
            // Example: instrument "EURUSD" gives "EURUSD_" followed by a new GUID string.
            InternalId = instrumentName + "_" + Guid.NewGuid().ToString();

            this.instrumentInfoProvider = instrumentInfoProvider;
            this.windowManager = windowManager;
            this.soConfig = soConfig;
            this.windowConfig = windowConfig;
            this.subscriber = subscriber;
            this.commandManager = commandManager;
            this.ui = ui;
            this.ordersProvider = ordersProvider;
            this.ordersManager = orderManager;
            this.windowStateCache = windowStateCache;
            this.quoteAggregator = quoteAggregator;
            this.newsManager = newsManager;
            this.newsService = newsService;
            this.chartHandle = chartHandle;
            // Captured here, so the constructor has to run on the thread whose dispatcher should
            // receive the posted orders-manager work.
            uiDispatcher = Dispatcher.CurrentDispatcher;

            commandManager.Register(this, true);
            ordersProvider.RegisterAll(this, true);

            // Cleanup removes these two handlers. While they are attached, the orders manager's
            // events hold a reference to this panel.
            ordersManager.Reload += AdvancedOrdersManagerReload;
            ordersManager.ActiveOrdersChanged += OrdersManagerActiveOrderChanged;

            // Account-settings changes are handled once across panels. The first panel to see it
            // re-enables the windows and marks the change as served.
            if (!newsService.AccountSettingsChangedServed)
            {
                // This runs before the static flags are read further down. In that case the
                // setters have just reset all three flags to true, so this panel starts with every
                // window button enabled.
                NewsServiceAccountSettingsChanged();
            }

            // Dialog messages are scoped by InternalId so that each panel only shows its own
            // dialogs.
            WeakReferenceMessenger.Default.Register<MDialogMessage, string>(this, InternalId, OnDialogMessage);
            // These registrations have no token, so every panel receives these broadcasts and
            // updates its own buttons from them.
            WeakReferenceMessenger.Default.Register<SettingsUpdateMessage>(this, OnSettingsUpdated);
            WeakReferenceMessenger.Default.Register<WindowSettingsStateMessage>(this, OnSettingsWindowStateChanged);
            WeakReferenceMessenger.Default.Register<AdvancedFunctionsStateMessage>(this, OnAdvancedFunctionsWindowStateChanged);
            WeakReferenceMessenger.Default.Register<ArchiveNewsWindowStateMessage>(this, OnArchiveNewsWindowStateChanged);

            // Each command is bound to a handler in this class or in a derived class. None of them
            // supplies a can-execute check, so enabling is driven by the bound Is…Enabled
            // properties.
            BuyCommand = new RelayCommand(OnBuyCommand);
            SellCommand = new RelayCommand(OnSellCommand);
            CloseCommand = new RelayCommand<CloseType>(OnCloseCommand);
            PinCommand = new RelayCommand(OnPinCommand);
            CalculatorCommand = new RelayCommand(OnCalculatorCommand);

            ArchiveCommand = new RelayCommand(OnArchiveCommand);
            BidCommand = new RelayCommand(OnBidCommand);
            OfferCommand = new RelayCommand(OnOfferCommand);
            SettingsCommand = new RelayCommand(OnSettingsCommand);
            AdvancedFunctionsCommand = new RelayCommand(OnAdvancedFunctionsCommand);
            StopLossCheckChanged = new RelayCommand<object>(OnStopLossCheckChanged);
            TakeProfitCheckChanged = new RelayCommand<object>(OnTakeProfitCheckChanged);
            DepthOfMarketIsExpandedChanged = new RelayCommand(OnDepthOfMarketIsExpandedChanged);

            // The list and the initial selection use the same two instances, so the starting
            // PendingType matches an entry in PendingTypesList.
            PendingOrderTypeViewModel pendingOrderTypeViewModelLimit = PendingOrderTypeViewModel.Limit;
            PendingOrderTypeViewModel pendingOrderTypeViewModelStop = PendingOrderTypeViewModel.Stop;
            PendingTypesList = new List<PendingOrderTypeViewModel>
            {
                pendingOrderTypeViewModelLimit,
                pendingOrderTypeViewModelStop
            };

            InstrumentName = instrumentName;
            SLBoxVisibility = Visibility.Hidden;
            TPBoxVisibility = Visibility.Hidden;
            DoMVisibility = Visibility.Collapsed;
            DoMItemsVisibility = Visibility.Collapsed;
            SLIsChecked = false;
            TPIsChecked = false;
            // Starts enabled only if no settings, advanced-functions or news-archive window was
            // left open by another panel. The static flags are shared across all instances.
            WindowSettingsEnabled = isSettingsButtonEnabled && isAdvancedFunctionsButtonEnabled && isNewsArchiveEnabled;
            AdvancedFunctionsEnabled = isAdvancedFunctionsButtonEnabled;
            NewsArchiveEnabled = isNewsArchiveEnabled;

            PendingType = pendingOrderTypeViewModelLimit;
            orderSizes = new ObservableCollection<decimal>();
            // Only the raw flags are set here. The buttons still read as disabled until
            // IsSizeValid becomes true, because the getters combine both values.
            IsBuyEnabled = IsSellEnabled = true;

            // Rebuilds the list first so that SetOrderSize can take its first entry. With no
            // instrument info, only configured sizes of at least 0.01 survive.
            ReloadOrderSizes();
            SetOrderSize();

            // Both units are read from the same order settings that OnSettingsUpdated replaces
            // later.
            this.SlTpUnit = windowConfig.OrderSettings.SlTpUnit;
            this.PLUnit = windowConfig.OrderSettings.PLUnit;
            includeCommission = windowConfig.OrderSettings.IncludeCommission;

            // orderSender, commands and moneyFormat are created only after the size setup above.
            orderSender = new Model.OrderSender(this, commandManager, soConfig, windowConfig, ordersProvider);
            commands = new HashSet<int>();
            // The culture's NumberFormatInfo may be read-only, so a clone is taken before setting
            // a space as the group separator.
            moneyFormat = Thread.CurrentThread.CurrentUICulture.NumberFormat;
            log.Debug("Is r/o: " + moneyFormat.IsReadOnly);
            moneyFormat = (NumberFormatInfo)moneyFormat.Clone();
            moneyFormat.NumberGroupSeparator = " ";
            LotSizeFractionPlaces = GetFractionPlaces();
            log.Debug("LotSizeFractionPlaces {0}", LotSizeFractionPlaces);
            // The keeper starts Ready, so the first Buy or Sell click is never blocked by the
            // in-progress guard.
            commandProcessKeeper = new CommandProcessKeeper(CommandProcessState.Ready);

            // Polls once a second, at idle priority, whether experts are enabled, because no
            // change event exists. A change re-sends the active order count along with the new
            // flag.
            eaEnabledTimer = new DispatcherTimer(DispatcherPriority.ContextIdle);
            // The lambda compares the cached flag with the provider on every tick. A change is
            // sent only when the value flips.
            eaEnabledTimer.Tick += (o, ea) =>
            {
                if (eaEnabled != instrumentInfoProvider.IsExpertsEnabled)
                {
                    eaEnabled = instrumentInfoProvider.IsExpertsEnabled;
                    // The count handler reads IsExpertsEnabled again when its posted action runs,
                    // so the message carries the current flag.
                    OrdersManagerActiveOrderChanged(ordersManager.ActiveOrdersCount);
                }
            };

            eaEnabledTimer.Interval = TimeSpan.FromSeconds(1);
            eaEnabledTimer.Start();
        }

        /// <summary>
        /// Shows the dialog modally with the settings carried by the message, then hands the chosen
        /// button back through the message's callback. Only messages sent with this panel's
        /// InternalId token arrive here.
        /// </summary>
        void OnDialogMessage(object sender, MDialogMessage msg)
        {
            log.Debug("Dialog message");
            MessageBoxResult result = BreDialogBox.Show(msg.ParentWindow, msg.Content, msg.Caption, msg.Button, msg.Icon, msg.DefaultResult);
            msg.ProcessCallback(result);
            log.Debug("After processing dialog callback");
        }

        /// <summary>
        /// Rebuilds the size list. Example: with MinLots 0.01 and configured sizes [0.005, 0.1,
        /// 0.10, 1], the list starts as [0.01]. 0.005 rounds to 0.00 and is skipped, 0.1 is added,
        /// 0.10 equals 0.1 and is skipped, and 1 is added, giving [0.01, 0.1, 1]. After MinLots,
        /// the configured order is kept and no sorting is done.
        /// </summary>
        private void ReloadOrderSizes()
        {
            // The list is cleared in place, so anything bound to OrderSizes sees the same
            // collection emptied and refilled.
            orderSizes.Clear();

            // Falls back to 0.01 lots when instrument info is missing. Configured sizes below this
            // value are dropped.
            decimal instrumentInfoMinLots = instrumentInfo?.MinLots ?? 0.01m;

            var configOrderSizes = windowConfig.OrderSettings.OrderSizes;
            if (instrumentInfo != null)
            {
                // MinLots always comes first in the list, so SetOrderSize picks it as the default
                // size.
                orderSizes.Add(instrumentInfo.MinLots);
            }

            int decimalPlaces = GetFractionPlaces();

            foreach (var orderSize in configOrderSizes)
            {
                // Config sizes are rounded to lot precision first. Entries that round to zero,
                // that become duplicates, or that fall below MinLots are skipped.
                var roundOrderSize = decimal.Round(orderSize, decimalPlaces);

                // Decimal equality ignores trailing zeros, so 0.1 and 0.10 count as the same
                // entry.
                if (!orderSizes.Contains(roundOrderSize) && roundOrderSize > 0M)
                {
                    if (roundOrderSize >= instrumentInfoMinLots)
                    {
                        orderSizes.Add(roundOrderSize);
                    }
                }
            }
        }

        /// <summary>
        /// Also called by the expert-flag timer and by SendInitialMessages. The message is sent
        /// with the InternalId token, so only recipients registered under this panel's token get
        /// it.
        /// </summary>
        protected void OrdersManagerActiveOrderChanged(int activeOrdersCount)
        {
            // The orders manager may raise this event off the UI thread, so the message is sent
            // through the dispatcher captured at construction.
            uiDispatcher.BeginInvoke((Action)(() =>
            {
                WeakReferenceMessenger.Default.Send(new ActiveOrdersCountMessage(activeOrdersCount, instrumentInfoProvider.IsExpertsEnabled), InternalId);
            })); 
        }

        /// <summary>
        /// Re-enables all three window buttons, and through their setters also resets the shared
        /// static flags. It then marks the change as served on the news service, so later
        /// constructors skip this call.
        /// </summary>
        private void NewsServiceAccountSettingsChanged()
        {
            AdvancedFunctionsEnabled = true;
            WindowSettingsEnabled = true;
            NewsArchiveEnabled = true;
            newsService.SetAccountSettingsChangedAsServed();
        }

        /// <summary>
        /// Posts to the UI thread because the orders manager may raise Reload from another thread.
        /// CloseWindowMessage has no token, so every recipient registered for it is reached.
        /// </summary>
        protected void AdvancedOrdersManagerReload()
        {
            uiDispatcher.BeginInvoke((Action)(() =>
            {
                WeakReferenceMessenger.Default.Send(new CloseWindowMessage());
                AdvancedFunctionsEnabled = true;
            })); 
        }

        /// <summary>
        /// The new config objects are assigned and saved first, because ReloadOrderSizes and the
        /// unit checks below read windowConfig and soConfig.
        /// </summary>
        protected virtual void OnSettingsUpdated(object sender, SettingsUpdateMessage msg)
        {
            log.Debug("Received settings msg");
            windowConfig.OrderSettings = msg.OrderOptions;
            windowConfig.ChartingSettings = msg.ChartingOptions;
            // The old channel selection is read before NewsSettings is replaced, so the comparison
            // below sees both values.
            var oldNewsChannelType = soConfig.NewsSettings.Channels;
            soConfig.NewsSettings = msg.NewsSettings;
            soConfig.Save();
            // A pending news request is aborted only when the channel selection actually changed.
            if(oldNewsChannelType != soConfig.NewsSettings.Channels)
                newsManager.AbortNewsRequest();

            // Rebuilds the size choices from the new configuration. Size itself is not reset, so
            // the current size can end up missing from the new list.
            ReloadOrderSizes();

            // Existing stop-loss and take-profit values are cleared when the unit changes, because
            // they would be read in the new unit.
            if (SlTpUnit != windowConfig.OrderSettings.SlTpUnit)
            {
                TakeProfit = null;
                StopLoss = null;
                this.SlTpUnit = windowConfig.OrderSettings.SlTpUnit;
            }

            this.PLUnit = windowConfig.OrderSettings.PLUnit;
            // Raised explicitly because the formatting depends on plUnit, even when the PLUnit
            // setter saw no change.
            RaisePropertyChanged(() => FormattedTotalPL);
            includeCommission = windowConfig.OrderSettings.IncludeCommission;
            // The DefaultCloseType setter also refreshes the close button's tooltip and text.
            DefaultCloseType = windowConfig.OrderSettings.CloseAction;

            // Tells the charting side that configuration changed, after all the settings above are
            // in place.
            ui.Charting.ConfigUpdated();
        }

        /// <summary>
        /// Only the settings button follows the settings window. The other two buttons stay as they
        /// are.
        /// </summary>
        protected virtual void OnSettingsWindowStateChanged(object sender, WindowSettingsStateMessage msg)
        {
            WindowSettingsEnabled = !msg.IsOpen;
            log.Debug("windowSettingsEnabled  changed to : " + (!msg.IsOpen).ToString());
        }

        /// <summary>
        /// While advanced functions is open, the settings, advanced-functions and news-archive
        /// buttons are all disabled, and closing it re-enables all three.
        /// </summary>
        protected virtual void OnAdvancedFunctionsWindowStateChanged(object sender, AdvancedFunctionsStateMessage msg)
        {
            AdvancedFunctionsEnabled = !msg.IsOpen;
            WindowSettingsEnabled = !msg.IsOpen;
            NewsArchiveEnabled = !msg.IsOpen;
            log.Debug("AdvancedFunctionsEnabled changed to : " + (!msg.IsOpen).ToString());
        }

        /// <summary>
        /// Has the same effect as the advanced-functions handler: the news-archive window locks and
        /// unlocks all three buttons together.
        /// </summary>
        protected virtual void OnArchiveNewsWindowStateChanged(object sender, ArchiveNewsWindowStateMessage msg)
        {
            AdvancedFunctionsEnabled = !msg.IsOpen;
            WindowSettingsEnabled = !msg.IsOpen;
            NewsArchiveEnabled = !msg.IsOpen;
            log.Debug("NewsArchiveEnabled changed to : " + (!msg.IsOpen).ToString());
        }

        /// <summary>
        /// Sends a market buy through orderSender, records the returned ids for OnCommandResult,
        /// tells the keeper an order was sent, and under hedging prevention may lock one or both
        /// sides according to the returned execution plan.
        /// </summary>
        protected virtual void OnBuyCommand()
        {
            // The warning is shown only when all three conditions hold: a command is still in
            // progress, hedging prevention is on, and Buy is disabled. Any other combination sends
            // the order.
            if (!commandProcessKeeper.IsReadyState() && windowConfig.OrderSettings.PreventHedging && !IsBuyEnabled)
            {
                ui.Notifications.Notify(NotifyIcon.Warning, "Zlecenia w trakcie realizacji", "Trwa obsługa poprzedniego zlecenia kupna / sprzedaży");
                return;
            }

            int[] commandIds;
            OrderExecutionPlan oep;
            try
            {
                // A price of 0 marks a market order. Unchecked or empty stop-loss and take-profit
                // values reach the sender as 0.
                commandIds = orderSender.SendOrder(instrumentName, instrumentInfo, OrderCommand.Buy, Size, 0.0M, SLIsChecked, TPIsChecked,
                    StopLoss.GetValueOrDefault(), TakeProfit.GetValueOrDefault(), SlTpUnit, out oep);
            }
            catch (Exception e)
            {
                // The exception ends the method here. No ids are recorded and the keeper is not
                // told about a send.
                ui.Notifications.Notify(NotifyIcon.Error, "Błąd składania zlecenia", "Zlecenie kupna nie zostało złożone ze względu na błąd");
                log.Error("Error while processing buy command");
                log.Error(e.Message);
                log.Error(e.StackTrace);
                return;
            }

            // A null result means nothing was sent. Returning here skips OnOrderSend, so the
            // keeper's state stays unchanged.
            if (commandIds is null)
            {
                log.Debug("Order sender returned null commandIds in OnBuyCommand");
                return;
            }

            // The ids are added before the keeper is updated. A result for one of these ids may
            // then arrive at any time through OnCommandResult.
            foreach (int commandId in commandIds)
                commands.Add(commandId);

            commandProcessKeeper.OnOrderSend();

            // The plan's disable flags are applied only when hedging prevention is on and at least
            // one command was sent. OnOrdersUpdated re-enables both sides once the keeper reaches
            // Ready.
            if(windowConfig.OrderSettings.PreventHedging && commandIds.Length > 0)
            {
                // Example: if the plan sets DisableSellCommands only, Sell is locked and Buy stays
                // enabled until OnOrdersUpdated sees the keeper return to Ready.
                IsBuyEnabled = !oep.DisableBuyCommands;
                IsSellEnabled = !oep.DisableSellCommands;
            }
        }

        /// <summary>
        /// Mirrors OnBuyCommand with OrderCommand.Sell. The in-progress guard checks IsSellEnabled
        /// instead of IsBuyEnabled.
        /// </summary>
        protected virtual void OnSellCommand()
        {
            // Example: while the keeper is busy with hedging prevention on and Sell locked by the
            // plan, a Sell click only shows the warning, while a Buy click still goes through if
            // Buy is enabled.
            if (!commandProcessKeeper.IsReadyState() && windowConfig.OrderSettings.PreventHedging && !IsSellEnabled)
            {
                ui.Notifications.Notify(NotifyIcon.Warning, "Zlecenia w trakcie realizacji", "Trwa obsługa poprzedniego zlecenia kupna / sprzedaży");
                return;
            }

            int[] commandIds;
            OrderExecutionPlan oep;
            try
            {
                commandIds = orderSender.SendOrder(instrumentName, instrumentInfo, OrderCommand.Sell, Size, 0.0M, SLIsChecked, TPIsChecked,
                    StopLoss.GetValueOrDefault(), TakeProfit.GetValueOrDefault(), SlTpUnit, out oep);
            }
            catch (Exception e)
            {
                ui.Notifications.Notify(NotifyIcon.Error, "Błąd składania zlecenia", "Zlecenie sprzedaży nie zostało złożone ze względu na błąd");
                log.Error("Error while processing sell command");
                log.Error(e.Message);
                log.Error(e.StackTrace);
                return;
            }

            if (commandIds is null)
            {
                log.Debug("Order sender returned null commandIds in OnSellCommand");
                return;
            }

            foreach (int commandId in commandIds)
                commands.Add(commandId);

            commandProcessKeeper.OnOrderSend();

            // The same plan rule as for Buy applies, so a Sell can also lock the Buy side.
            if (windowConfig.OrderSettings.PreventHedging && commandIds.Length > 0)
            {
                IsBuyEnabled = !oep.DisableBuyCommands;
                IsSellEnabled = !oep.DisableSellCommands;
            }
        }

        /// <summary>
        /// Places a buy limit or buy stop at BidPendingPrice, checked against the current ask.
        /// Example: with ask 1.1000, a limit at 1.0950 passes and a limit at 1.1050 is rejected,
        /// while a stop at 1.1050 passes.
        /// </summary>
        protected virtual void OnBidCommand()
        {
            // A pending price of zero means none has been entered, so this is a silent no-op.
            if (BidPendingPrice == 0.00m)
                return;

            // A buy limit must sit at or below the ask and a buy stop at or above it. A price
            // equal to the ask passes both checks.
            if (BidPendingPrice > AskPrice && PendingType.OrderType == PendingOrderType.Limit)
            {
                ui.Notifications.OrderNotify(0, false, "Błąd otwarcia zlecenia", "Błąd - Cena otwarcia jest większa niż cena kupna");
                return;
            }

            if (BidPendingPrice < AskPrice && PendingType.OrderType == PendingOrderType.Stop)
            {
                ui.Notifications.OrderNotify(0, false, "Błąd otwarcia zlecenia", "Błąd - Cena otwarcia jest mniejsza niż cena kupna");
                return;
            }

            // Any pending type other than Limit is sent as a stop order.
            var orderCommand = PendingType.OrderType == PendingOrderType.Limit ? OrderCommand.BuyLimit : OrderCommand.BuyStop;

            int[] commandIds;
            try
            {
                // Pending orders use the overload without an execution plan, so they never change
                // the Buy or Sell locks.
                commandIds = orderSender.SendOrder(instrumentName, instrumentInfo, orderCommand, Size, BidPendingPrice, SLIsChecked, TPIsChecked,
                    StopLoss.GetValueOrDefault(), TakeProfit.GetValueOrDefault(), SlTpUnit);

                // OnOrderSend is called inside the try, so it runs only if SendOrder did not
                // throw.
                commandProcessKeeper.OnOrderSend();
            }
            catch (Exception e)
            {
                ui.Notifications.Notify(NotifyIcon.Error, "Błąd składania zlecenia", "Zlecenie oczekujące nie zostało złożone ze względu na błąd");
                log.Error("Error while processing bid command");
                log.Error(e.Message);
                log.Error(e.StackTrace);
                return;
            }
            // Unlike the market orders there is no null check here. A null result from SendOrder
            // would throw in this loop.
            foreach (int commandId in commandIds)
                commands.Add(commandId);
        }

        /// <summary>
        /// Places a sell limit or sell stop at OfferPendingPrice, checked against the current bid.
        /// Example: with bid 1.0998, a limit at 1.1050 passes and a stop at 1.0950 passes.
        /// </summary>
        protected virtual void OnOfferCommand()
        {
            if (OfferPendingPrice == 0.00m)
                return;

            // The sell side mirrors the buy rules against the bid: a sell stop must be at or below
            // the bid and a sell limit at or above it.
            if (OfferPendingPrice > BidPrice && PendingType.OrderType == PendingOrderType.Stop)
            {
                ui.Notifications.OrderNotify(0, false, "Błąd otwarcia zlecenia", "Błąd - Cena otwarcia jest większa niż cena sprzedaży");
                return;
            }

            if (OfferPendingPrice < BidPrice && PendingType.OrderType == PendingOrderType.Limit)
            {
                ui.Notifications.OrderNotify(0, false, "Błąd otwarcia zlecenia", "Błąd - Cena otwarcia jest mniejsza niż cena sprzedaży");
                return;
            }

            // Any pending type other than Limit is sent as a stop order.
            var orderCommand = PendingType.OrderType == PendingOrderType.Limit ? OrderCommand.SellLimit : OrderCommand.SellStop;

            int[] commandIds;
            try
            {
                commandIds = orderSender.SendOrder(instrumentName, instrumentInfo, orderCommand, Size, OfferPendingPrice, SLIsChecked, TPIsChecked,
                    StopLoss.GetValueOrDefault(), TakeProfit.GetValueOrDefault(), SlTpUnit);

                commandProcessKeeper.OnOrderSend();
            }
            catch (Exception e)
            {
                ui.Notifications.Notify(NotifyIcon.Error, "Błąd składania zlecenia", "Zlecenie oczekujące nie zostało złożone ze względu na błąd");
                log.Error("Error while processing offer command");
                log.Error(e.Message);
                log.Error(e.StackTrace);
                return;
            }
            foreach (int commandId in commandIds)
                commands.Add(commandId);
        }

        /// <summary>
        /// CloseAll returns a single command id for the chosen close type. It is recorded only if
        /// neither CloseAll nor the keeper update threw.
        /// </summary>
        protected void OnCloseCommand(CloseType closeType)
        {
            int commandId;
            try
            {
                commandId = orderSender.CloseAll(closeType, InstrumentName);
                commandProcessKeeper.OnOrderSend();
            }
            catch (Exception e)
            {
                ui.Notifications.Notify(NotifyIcon.Error, "Błąd składania zlecenia", "Zlecenie zamknięcia pozycji nie zostało złożone ze względu na błąd");
                log.Error("Error while processing close command");
                log.Error(e.Message);
                log.Error(e.StackTrace);
                return;
            }
            commands.Add(commandId);
        }

        /// <summary>
        /// Hands the news service to whoever opens the archive window, sent with this panel's
        /// token.
        /// </summary>
        private void OnArchiveCommand()
        {
            WeakReferenceMessenger.Default.Send(new NewsArchiveMessage(newsService), InternalId);
        }

        protected virtual void OnSettingsCommand()
        {
            // Sends the current order, charting and news settings to the settings window opener,
            // scoped to this panel.
            WeakReferenceMessenger.Default.Send(new SettingsOpenMessage(windowConfig.OrderSettings, windowConfig.ChartingSettings, soConfig.NewsSettings), InternalId);
        }

        /// <summary>
        /// Sends everything the advanced-functions window needs, including the live OrderSizes
        /// collection and the current bid and ask fields.
        /// </summary>
        protected virtual void OnAdvancedFunctionsCommand()
        {
            InstrumentSettings instrumentSettings = null;
            // TryGetValue leaves instrumentSettings null when the instrument has no entry, so the
            // message then carries null settings.
            soConfig.InstrumentsSettings.TryGetValue(instrumentName, out instrumentSettings);
            WeakReferenceMessenger.Default.Send(new AdvancedFunctionsMessage(instrumentName, bidPrice, askPrice, instrumentInfoProvider,
                ordersManager, quoteAggregator, ordersProvider, soConfig, instrumentInfo, instrumentSettings, OrderSizes) { InternalId = InternalId }, InternalId);
        }

        /// <summary>
        /// Only the visibility of the stop-loss box changes here. SLIsChecked and the typed value
        /// are left as they are.
        /// </summary>
        protected virtual void OnStopLossCheckChanged(object isCheckedObj)
        {
            // The binding passes the checkbox state as object. Anything that is not a bool,
            // including null, is logged and ignored.
            if (!(isCheckedObj is bool))
            {
                log.Debug("Invoked command without valid parameter");
                return;
            }

            bool isChecked = (bool)isCheckedObj;
            SLBoxVisibility = isChecked == true ? Visibility.Visible : Visibility.Hidden;
        }

        /// <summary>
        /// Same as the stop-loss handler, but for the take-profit box.
        /// </summary>
        protected virtual void OnTakeProfitCheckChanged(object isCheckedObj)
        {
            if (!(isCheckedObj is bool))
            {
                log.Debug("Invoked command without valid parameter");
                return;
            }

            bool isChecked = (bool)isCheckedObj;
            TPBoxVisibility = isChecked == true ? Visibility.Visible : Visibility.Hidden;
        }

        /// <summary>
        /// Called after DoMIsExpanded changes, either through the bound command or directly from
        /// SetInstrumentState.
        /// </summary>
        protected virtual void OnDepthOfMarketIsExpandedChanged()
        {
            // When autoExecute is set, the expand state is being restored programmatically. The
            // subscription is left untouched and only visibility and size are updated.
            if (!autoExecute)
            {
                if (domIsExpanded)
                {
                    // Subscribing happens only when the panel is expanded. Collapsing
                    // unsubscribes, so no quotes are requested while the grid is hidden.
                    var result = subscriber.SubscribeInstrument(InstrumentName);
                    // An instrument that is already registered counts as success. Any other
                    // failure collapses the panel again without turning depth of market on.
                    if (result != RegisterInstrumentResult.Success
                        && result != RegisterInstrumentResult.InstrumentAlreadyRegistered)
                    {
                        // Returns before updating visibility and sending the resize message, so
                        // the failed attempt changes neither.
                        DoMIsExpanded = false;
                        return;
                    }
                }
                else
                    subscriber.UnsubscribeInstrument(InstrumentName);

                // Records whether a subscription is active, so that Cleanup knows whether to
                // unsubscribe.
                DoMIsTurnedOn = domIsExpanded;
            }

            DoMItemsVisibility = domIsExpanded ? Visibility.Visible : Visibility.Collapsed;

            // Height depends on the expand state, so the window is asked to resize after every
            // change.
            WeakReferenceMessenger.Default.Send(new ResizeWindowMessage(this, new Size(Width, Height)), InternalId);
        }

        /// <summary>
        /// Wraps the setter so that OnDepthOfMarketIsExpandedChanged, if the binding triggers it,
        /// skips the subscribe and unsubscribe calls.
        /// </summary>
        protected void AutoExpandDoM(bool domIsExpanded)
        {
            // The flag is true only while the setter runs, so only a handler triggered by that
            // setter sees it. It is reset straight afterwards.
            autoExecute = true;
            DoMIsExpanded = domIsExpanded;
            autoExecute = false;
        }

        public string InstrumentName
        {
            get { return instrumentName; }
            set
            {
                if (instrumentName != value)
                {
                    instrumentName = value;
                    RaisePropertyChanged(() => InstrumentName);
                }
            }
        }

        /// <summary>
        /// Like the other price setters, this raises only on a real change, and it also raises its
        /// Formatted companion so bound text refreshes.
        /// </summary>
        public decimal BidPrice
        {
            get { return bidPrice; }
            set
            {
                if (bidPrice != value)
                {
                    bidPrice = value;
                    RaisePropertyChanged(() => BidPrice);
                    RaisePropertyChanged(() => FormattedBidPrice);
                }
            }
        }

        public decimal AskPrice
        {
            get { return askPrice; }
            set
            {
                if (askPrice != value)
                {
                    askPrice = value;
                    RaisePropertyChanged(() => AskPrice);
                    RaisePropertyChanged(() => FormattedAskPrice);
                }
            }
        }

        public decimal PriceSpread
        {
            get { return priceSpread; }
            set
            {
                if (value != priceSpread)
                {
                    priceSpread = value;
                    RaisePropertyChanged(() => PriceSpread);
                }
            }
        }

        public decimal DayLowPrice
        {
            get { return dayLowPrice; }
            set
            {
                if (value != dayLowPrice)
                {
                    dayLowPrice = value;
                    RaisePropertyChanged(() => DayLowPrice);
                    RaisePropertyChanged(() => FormattedDayLowPrice);
                }
            }
        }

        public decimal DayHighPrice
        {
            get { return dayHighPrice; }
            set
            {
                if (dayHighPrice != value)
                {
                    dayHighPrice = value;
                    RaisePropertyChanged(() => DayHighPrice);
                    RaisePropertyChanged(() => FormattedDayHighPrice);
                }
            }
        }

        /// <summary>
        /// Example: with Digits 5, 1.2 shows as "1.20000". Unlike the bid and ask text, zero is
        /// shown as a padded zero rather than empty text.
        /// </summary>
        public string FormattedDayLowPrice 
        { 
            get
            {
                if (instrumentInfo != null)
                    return DayLowPrice.ToString($"F{instrumentInfo.Digits}");
                else
                    return DayLowPrice.ToString();
            }
        }

        public string FormattedDayHighPrice
        {
            get
            {
                if (instrumentInfo != null)
                    return DayHighPrice.ToString($"F{instrumentInfo.Digits}");
                else
                    return DayHighPrice.ToString();
            }
        }

        public decimal TotalAverage
        {
            get { return totalAverage; }
            set
            {
                if (totalAverage != value)
                {
                    totalAverage = value;
                    RaisePropertyChanged(() => TotalAverage);
                    RaisePropertyChanged(() => FormattedTotalAverage);
                }
            }
        }

        /// <summary>
        /// Uses the same Digits-based format as the day prices. It falls back to the default
        /// decimal text until instrument info is set.
        /// </summary>
        public string FormattedTotalAverage
        {
            get
            {
                if (instrumentInfo != null)
                    return totalAverage.ToString($"F{instrumentInfo.Digits}");
                else
                    return totalAverage.ToString();
            }
        }

        public decimal TotalPL
        {
            get { return totalPL; }
            set
            {
                if (totalPL != value)
                {
                    totalPL = value;
                    RaisePropertyChanged(() => TotalPL);
                    RaisePropertyChanged(() => FormattedTotalPL);
                }
            }
        }

        /// <summary>
        /// Example: 12.5 pips shows as "12.5" and 3.14159 as "3.142", while a money total of -12.5
        /// shows as "-12.50".
        /// </summary>
        public string FormattedTotalPL
        {
            get
            {
                switch(plUnit)
                {
                    case PLUnit.PipsPerLot:
                    case PLUnit.PipsPerDeciLot:
                        // Point and pip values show up to three decimals with trailing zeros
                        // dropped. Money is always shown with two decimals.
                        return string.Format("{0:0.###}", totalPL);
                    default:
                        return totalPL.ToString("F2");
                }
            }
        }

        public decimal TotalPosition
        {
            get { return totalPosition; }
            set
            {
                if (totalPosition != value)
                {
                    totalPosition = value;
                    RaisePropertyChanged(() => TotalPosition);
                }
            }
        }

        public decimal OfferPendingPrice
        {
            get { return offerPendingPrice; }
            set
            {
                if (offerPendingPrice != value)
                {
                    offerPendingPrice = value;
                    RaisePropertyChanged(() => OfferPendingPrice);
                }
            }
        }

        public decimal BidPendingPrice
        {
            get { return bidPendingPrice; }
            set
            {
                if (bidPendingPrice != value)
                {
                    bidPendingPrice = value;
                    RaisePropertyChanged(() => BidPendingPrice);
                }
            }
        }

        /// <summary>
        /// Also broadcasts SizeChangedMessage without a token, passing this panel as the second
        /// argument, and refreshes the margin text that depends on Size.
        /// </summary>
        public decimal Size
        {
            get { return size; }
            set
            {
                if (size != value)
                {
                    // A size of zero is silently ignored, so Size can never become 0. The previous
                    // value stays in place.
                    if (value != 0.0M)
                    {
                        size = value;
                        RaisePropertyChanged(() => Size);
                        RaisePropertyChanged(() => FormattedMarginRequired);
                        WeakReferenceMessenger.Default.Send(new SizeChangedMessage(Size, this));
                    };
                }
            }
        }

        /// <summary>
        /// Set once in the constructor from GetFractionPlaces.
        /// </summary>
        public int LotSizeFractionPlaces
        {
            get { return lotSizeFractionPlaces; }
            set
            {
                if (lotSizeFractionPlaces != value)
                {
                    lotSizeFractionPlaces = value;
                    RaisePropertyChanged(() => LotSizeFractionPlaces);
                }
            }
        }

        /// <summary>
        /// The setter is private, and within this class the collection is only edited in place by
        /// ReloadOrderSizes.
        /// </summary>
        public ObservableCollection<decimal> OrderSizes
        {
            get { return orderSizes; }
            private set
            {
                if (orderSizes != value)
                {
                    orderSizes = value;
                    RaisePropertyChanged(() => OrderSizes);
                }
            }
        }

        /// <summary>
        /// Both enable getters depend on this value, so their change notifications are raised here
        /// too.
        /// </summary>
        public bool IsSizeValid
        {
            get { return isSizeValid; }
            set
            {
                if (isSizeValid != value)
                {
                    isSizeValid = value;
                    RaisePropertyChanged(() => IsSizeValid);
                    RaisePropertyChanged(() => IsBuyEnabled);
                    RaisePropertyChanged(() => IsSellEnabled);
                }
            }
        }

        /// <summary>
        /// Example: with isBuyEnabled true and IsSizeValid false, the getter returns false. When
        /// IsSizeValid turns true, the button enables without the hedging flag being touched.
        /// </summary>
        public bool IsBuyEnabled
        {
            // The effective value also requires a valid size. The setter only stores the raw flag,
            // so the getter can be false even right after setting true.
            get { return isBuyEnabled && IsSizeValid; }
            set
            {
                if (isBuyEnabled != value)
                {
                    isBuyEnabled = value;
                    RaisePropertyChanged(() => IsBuyEnabled);
                }
            }
        }

        public bool IsSellEnabled
        {
            get { return isSellEnabled && IsSizeValid; }
            set
            {
                if (isSellEnabled != value)
                {
                    isSellEnabled = value;
                    RaisePropertyChanged(() => IsSellEnabled);
                }
            }
        }

        public bool IsCalculatorEnabled
        {
            get { return isCalculatorEnabled; }
            set
            {
                if (isCalculatorEnabled != value)
                {
                    isCalculatorEnabled = value;
                    RaisePropertyChanged(() => IsCalculatorEnabled);
                }
            }
        }

        /// <summary>
        /// Whole numbers in the unit held by SlTpUnit. OnSettingsUpdated clears this value when
        /// that unit changes.
        /// </summary>
        public int? TakeProfit
        {
            get { return takeProfit; }
            set
            {
                if (takeProfit != value)
                {
                    takeProfit = value;
                    RaisePropertyChanged(() => TakeProfit);
                }
            }
        }

        public int? StopLoss
        {
            get { return stopLoss; }
            set
            {
                if (stopLoss != value)
                {
                    stopLoss = value;
                    RaisePropertyChanged(() => StopLoss);
                }
            }
        }

        public Visibility DoMVisibility
        {
            get { return domVisibility; }
            set
            {
                if (domVisibility != value)
                {
                    domVisibility = value;
                    RaisePropertyChanged(() => DoMVisibility);
                }
            }
        }

        public Visibility DoMItemsVisibility
        {
            get { return domItemsVisibility; }
            set
            {
                if (domItemsVisibility != value)
                {
                    domItemsVisibility = value;
                    RaisePropertyChanged(() => DoMItemsVisibility);
                }
            }
        }

        public Visibility SLBoxVisibility
        {
            get { return slBoxVisibility; }
            set
            {
                if (slBoxVisibility != value)
                {
                    slBoxVisibility = value;
                    RaisePropertyChanged(() => SLBoxVisibility);
                }
            }
        }

        public Visibility TPBoxVisibility
        {
            get { return tpBoxVisibility; }
            set
            {
                if (tpBoxVisibility != value)
                {
                    tpBoxVisibility = value;
                    RaisePropertyChanged(() => TPBoxVisibility);
                }
            }
        }

        public bool SLIsChecked
        {
            get { return slIsChecked; }
            set
            {
                if (slIsChecked != value)
                {
                    slIsChecked = value;
                    RaisePropertyChanged(() => SLIsChecked);
                }
            }
        }

        public bool TPIsChecked
        {
            get { return tpIsChecked; }
            set
            {
                if (tpIsChecked != value)
                {
                    tpIsChecked = value;
                    RaisePropertyChanged(() => TPIsChecked);
                }
            }
        }

        /// <summary>
        /// The setter only stores the value and notifies. Subscription and visibility are handled
        /// by OnDepthOfMarketIsExpandedChanged.
        /// </summary>
        public bool DoMIsExpanded
        {
            get { return domIsExpanded; }
            set
            {
                if (domIsExpanded != value)
                {
                    domIsExpanded = value;
                    RaisePropertyChanged(() => DoMIsExpanded);
                }
            }
        }

        /// <summary>
        /// Applies to the settings button. The other window setters follow the same pattern with
        /// their own static flag.
        /// </summary>
        public bool WindowSettingsEnabled
        {
            get { return windowSettingsEnabled; }
            set
            {
                if (windowSettingsEnabled != value)
                {
                    windowSettingsEnabled = value;
                    // Also updates the static flag, so panels created later inherit the state of
                    // the shared settings window.
                    isSettingsButtonEnabled = value;
                    RaisePropertyChanged(() => WindowSettingsEnabled);
                }
            }
        }

        public bool AdvancedFunctionsEnabled
        {
            get { return advancedFunctionsEnabled; }
            set
            {
                if (advancedFunctionsEnabled != value)
                {
                    advancedFunctionsEnabled = value;
                    isAdvancedFunctionsButtonEnabled = value;
                    RaisePropertyChanged(() => AdvancedFunctionsEnabled);
                }
            }
        }

        public bool NewsArchiveEnabled
        {
            get { return newsArchiveEnabled; }
            set
            {
                if (newsArchiveEnabled != value)
                {
                    newsArchiveEnabled = value;
                    isNewsArchiveEnabled = value;
                    RaisePropertyChanged(() => NewsArchiveEnabled);
                }
            }
        }

        /// <summary>
        /// Each derived panel supplies it. It is saved and restored with the rest of the instrument
        /// state.
        /// </summary>
        public abstract bool ViewExpanded { get; set; }

        public List<PendingOrderTypeViewModel> PendingTypesList
        {
            get { return pendingTypesList; }
            set
            {
                if (pendingTypesList != value)
                {
                    pendingTypesList = value;
                    RaisePropertyChanged(() => PendingTypesList);
                }
            }
        }

        public PendingOrderTypeViewModel PendingType
        {
            get { return pendingType; }
            set
            {
                if (pendingType != value)
                {
                    pendingType = value;
                    RaisePropertyChanged(() => PendingType);
                }
            }
        }

        public DepthOfMarketRow[] DepthOfMarket
        {
            get { return depthOfMarket; }
            set
            {
                if (depthOfMarket != value)
                {
                    depthOfMarket = value;
                    RaisePropertyChanged(() => DepthOfMarket);
                }
            }
        }

        public CloseItem[] CloseTypes
        {
            get { return closeTypes; }
            set
            {
                if (closeTypes != value)
                {
                    closeTypes = value;
                    RaisePropertyChanged(() => CloseTypes);
                }
            }
        }

        /// <summary>
        /// The tooltip and button text are computed from this value, so both are refreshed here as
        /// well.
        /// </summary>
        public CloseType DefaultCloseType
        {
            get { return defaultCloseType; }
            set
            {
                if (defaultCloseType != value)
                {
                    defaultCloseType = value;
                    RaisePropertyChanged(() => DefaultCloseType);
                    RaisePropertyChanged(() => DefaultCloseButtonToolTip);
                    RaisePropertyChanged(() => DefaultCloseButtonText);
                }
            }
        }

        /// <summary>
        /// For the two instrument-specific close types, this dereferences instrumentInfo through
        /// GetCloseTypeDescription.
        /// </summary>
        public object DefaultCloseButtonToolTip
        {
            get => GetCloseTypeDescription(defaultCloseType);
        }

        public string DefaultCloseButtonText
        {
            get => GetDefaultCloseButtonText(defaultCloseType);
        }

        public int PipPosition
        {
            get { return pipPosition; }
            set
            {
                if (pipPosition != value)
                {
                    pipPosition = value;
                    RaisePropertyChanged(() => PipPosition);
                }
            }
        }

        public int Digits
        {
            get => digits;
            set
            {
                if (digits != value)
                {
                    digits = value;
                    RaisePropertyChanged(() => Digits);
                }
            }
        }
        
        /// <summary>
        /// Example: with Digits 3, 151.2 shows as "151.200". A zero bid shows as empty text.
        /// </summary>
        public string FormattedBidPrice
        {
            get
            {
                // A price of zero or less means no quote has arrived yet, so an empty string is
                // shown instead of zero.
                if (instrumentInfo != null && bidPrice > 0)
                    return bidPrice.ToString($"F{instrumentInfo.Digits}");
                else
                    return string.Empty;
            }
        }

        public string FormattedAskPrice
        {
            get
            {
                if (instrumentInfo != null && askPrice > 0)
                    return askPrice.ToString($"F{instrumentInfo.Digits}");
                else
                    return string.Empty;
            }
        }

        /// <summary>
        /// Formatting uses the space group separator and the UI culture's decimal separator.
        /// Example: 1234.5 shows as "1 234.50".
        /// </summary>
        public string FormattedMarginRequired 
        { 
            get
            {
                // With no instrument info the lot size defaults to 100, giving a margin equal to
                // Size. For example, 0.5 lots with LotSize 100000 gives 500.00.
                decimal marginRequired = Size * (instrumentInfo?.LotSize ?? 100) / 100;
                return string.Format(moneyFormat, "{0:N2}", marginRequired);
            }
        }

        public SlTpUnit SlTpUnit
        {
            get => sltpUnit;
            set
            {
                if(sltpUnit != value)
                {
                    sltpUnit = value;
                    RaisePropertyChanged(() => SlTpUnit);
                    RaisePropertyChanged(() => FormattedSlTpUnit);
                }
            }
        }

        /// <summary>
        /// Text for the unit label, taken from the enum's description and refreshed whenever
        /// SlTpUnit changes.
        /// </summary>
        public string FormattedSlTpUnit => sltpUnit.GetDescription();

        public PLUnit PLUnit
        {
            get => plUnit;
            set
            {
                if(plUnit != value)
                {
                    plUnit = value;
                    RaisePropertyChanged(() => PLUnit);
                    RaisePropertyChanged(() => FormattedPLUnit);
                }
            }
        }

        public string FormattedPLUnit => plUnit.GetDescription();

        /// <summary>
        /// Panel width is a fixed 211 units scaled for DPI.
        /// </summary>
        public double Width => DpiHelper.ScaleX(211);
        /// <summary>
        /// Computed each time it is read, and sent with ResizeWindowMessage after depth-of-market
        /// changes.
        /// </summary>
        public double Height
        {
            get
            {
                int slCosmeticOffset = 0;
                var os = Environment.OSVersion;
                // Windows with major version 5 or lower has a shorter stop-loss area, so the
                // heights below shrink by 22 units. The expanded depth-of-market height shrinks by
                // 1.6 times that, to 291.
                if (os.Platform == PlatformID.Win32NT && os.Version.Major <= 5)
                {
                    // Windows XP
                    slCosmeticOffset = -22;
                }

                // Example on the older system: 327 + 1.6 × -22 = 291.8, truncated to 291.
                // Collapsed gives 237 and hidden gives 216, all before DPI scaling.
                if (domVisibility == Visibility.Visible)
                {
                    // Heights before DPI scaling: 327 with depth of market visible and expanded,
                    // 259 visible but collapsed, and 238 when depth of market is hidden.
                    return domIsExpanded ? DpiHelper.ScaleY((int)(327 + 1.6 * slCosmeticOffset)) : DpiHelper.ScaleY(259 + slCosmeticOffset);
                }
                else
                {
                    return DpiHelper.ScaleY(238 + slCosmeticOffset);
                }
            }
        }
        
        /// <summary>
        /// The setter stores the value without raising a property change.
        /// </summary>
        public decimal MinLots
        {
            get => minLots;
            set
            {
                if(minLots != value)
                {
                    minLots = value;
                }
            }
        }

        /// <summary>
        /// Publishes the current active-order count and expert flag through the same posted path as
        /// the orders-manager event.
        /// </summary>
        public void SendInitialMessages()
        {
            OrdersManagerActiveOrderChanged(ordersManager.ActiveOrdersCount);
        }

        /// <summary>
        /// Saves state only when a cache entry already exists for this chart handle. Nothing is
        /// created otherwise.
        /// </summary>
        protected void SaveWindowState(bool isPinWindow)
        {
            IWindowState windowState;
            if (windowStateCache.TryGetValue(chartHandle, out windowState))
            {
                windowState.InstrumentState = GetInstrumentState();
                windowState.IsPinWindow = isPinWindow;
            }
        }

        /// <summary>
        /// Snapshot used by SaveWindowState. PendingType is stored as its enum and mapped back in
        /// SetInstrumentState. The read of PendingType.OrderType requires PendingType to be set.
        /// </summary>
        protected virtual InstrumentState GetInstrumentState()
        {
            return new InstrumentState
            {
                AskPrice = AskPrice,
                BidPrice = BidPrice,
                BidStopPrice = BidPendingPrice,
                DayHighPrice = DayHighPrice,
                DayLowPrice = DayLowPrice,
                InstrumentInfo = instrumentInfo,
                InstrumentName = InstrumentName,
                OfferStopPrice = OfferPendingPrice,
                PriceSpread = PriceSpread,
                Size = Size,
                TotalAverage = TotalAverage,
                TotalPL = TotalPL,
                TotalPosition = TotalPosition,
                DoMIsExpanded = DoMIsExpanded,
                DoMIsTurnedOn = DoMIsTurnedOn,
                IsStopLossChecked = SLIsChecked,
                IsTakeProfitChecked = TPIsChecked,
                StopLoss = StopLoss,
                TakeProfit = TakeProfit,
                ViewExpanded = ViewExpanded,
                PendingType = PendingType.OrderType
            };
        }

        /// <summary>
        /// Restores a saved panel. Order sizes must be reloaded before Size is clamped to minLots,
        /// and instrument info is applied last, which may reload the sizes again.
        /// </summary>
        public virtual void SetInstrumentState(InstrumentState instrumentState)
        {
            AskPrice = instrumentState.AskPrice;
            BidPrice = instrumentState.BidPrice;
            BidPendingPrice = instrumentState.BidStopPrice;
            DayHighPrice = instrumentState.DayHighPrice;
            DayLowPrice = instrumentState.DayLowPrice;
            InstrumentName = instrumentState.InstrumentName;
            OfferPendingPrice = instrumentState.OfferStopPrice;
            PriceSpread = instrumentState.PriceSpread;

            TotalAverage = instrumentState.TotalAverage;
            TotalPL = instrumentState.TotalPL;
            TotalPosition = instrumentState.TotalPosition;

            // The field is set directly rather than through AutoExpandDoM. The subscription is
            // therefore started by the explicit handler call further down.
            DoMIsExpanded = instrumentState.DoMIsExpanded;
            DoMIsTurnedOn = instrumentState.DoMIsTurnedOn;

            SLIsChecked = instrumentState.IsStopLossChecked;
            // The visibilities are set here because restoring SLIsChecked and TPIsChecked does not
            // run the checkbox commands.
            SLBoxVisibility = instrumentState.IsStopLossChecked == true ? Visibility.Visible : Visibility.Hidden;
            TPBoxVisibility = instrumentState.IsTakeProfitChecked == true ? Visibility.Visible : Visibility.Hidden;
            TPIsChecked = instrumentState.IsTakeProfitChecked;
            StopLoss = instrumentState.StopLoss;
            TakeProfit = instrumentState.TakeProfit;

            ViewExpanded = instrumentState.ViewExpanded;
            // Every saved value other than Limit restores as the Stop entry.
            PendingType = instrumentState.PendingType == PendingOrderType.Limit ? PendingOrderTypeViewModel.Limit : PendingOrderTypeViewModel.Stop;
            // Runs with the instrumentInfo the panel already holds. The new info is applied only
            // at the end of this method.
            ReloadOrderSizes();
            // Restored sizes below minLots are raised to minLots. Note that minLots is this
            // panel's own field, not instrumentInfo.MinLots.
            this.Size = instrumentState.Size >= minLots ? instrumentState.Size : minLots;

            // The expand state was restored directly, so the subscription and visibility handler
            // is run by hand.
            if (instrumentState.DoMIsExpanded)
                OnDepthOfMarketIsExpandedChanged();

            // The calculator is enabled only once both restored prices are non-zero.
            if (BidPrice != 0m && AskPrice != 0m)
                IsCalculatorEnabled = true;

            // Applied last, so the formatted prices are refreshed with the restored values already
            // in place.
            SetInstrumentInfo(instrumentState.InstrumentInfo);
        }

        /// <summary>
        /// Example: the first call always reloads sizes. A later call that moves MinLots from 0.01
        /// to 0.1 reloads them again, while a call with the same MinLots does not.
        /// </summary>
        public void SetInstrumentInfo(InstrumentInfo instrumentInfo)
        {
            // True on the first call, when no info is stored yet, or when the new info has a
            // different MinLots. Passing null after non-null info does not count as a change.
            bool minLotsChanged = this.instrumentInfo == null || ((instrumentInfo != null && this.instrumentInfo != null) && instrumentInfo.MinLots != this.instrumentInfo.MinLots);

            // Assign before the steps below, because InitCloseTypes and SetViewModelProperties
            // read this field and dereference it.
            this.instrumentInfo = instrumentInfo;
            
            if (instrumentInfo != null)
            {
                // domConverter is rebuilt only when settings exist for the instrument. Otherwise
                // the earlier converter, or null, is kept.
                if (soConfig.InstrumentsSettings.TryGetValue(instrumentInfo.InstrumentName, out var instrumentSettings))
                {
                    domConverter = new DoMConverter(instrumentInfo.Digits, instrumentSettings.DisplayDoMVolume);
                }

                Digits = instrumentInfo.Digits;
                // Builds the close list before DefaultCloseType is set, so the tooltip text can
                // read the new instrument name.
                InitCloseTypes();
                DefaultCloseType = windowConfig.OrderSettings.CloseAction;
                SetViewModelProperties();
            }

            // Runs even when the info is null, so the formatted text switches back to its fallback
            // forms.
            RaiseFormattedProperties();
            // The order sizes list starts with MinLots and filters entries against it, so it must
            // be rebuilt when MinLots changes.
            if (minLotsChanged)
            {
                ReloadOrderSizes();
            }
        }
        
        /// <summary>
        /// Order of the close drop-down: close for the instrument, close all, delete pending for
        /// the instrument, delete all pending.
        /// </summary>
        private void InitCloseTypes()
        {
            List<CloseItem> closeTypes = new List<CloseItem>();
            closeTypes.Add(new CloseItem { Name = GetCloseTypeDescription(CloseType.CloseAllForInstrument), Type = CloseType.CloseAllForInstrument });
            closeTypes.Add(new CloseItem { Name = GetCloseTypeDescription(CloseType.CloseAll), Type = CloseType.CloseAll });

            closeTypes.Add(new CloseItem { Name = GetCloseTypeDescription(CloseType.DeleteAllPendingForInstrument), Type = CloseType.DeleteAllPendingForInstrument });
            closeTypes.Add(new CloseItem { Name = GetCloseTypeDescription(CloseType.DeleteAllPending), Type = CloseType.DeleteAllPending });

            CloseTypes = closeTypes.ToArray();
        }

        private string GetCloseTypeDescription(CloseType closeType)
        {
            switch (closeType)
            {
                case CloseType.CloseAll:
                    return @"Zamknij wszystkie otwarte";
                case CloseType.CloseAllForInstrument:
                    // Reads instrumentInfo.InstrumentName, so this is only reached after
                    // instrument info has been set, which InitCloseTypes requires.
                    return $@"Zamknij wszystkie otwarte dla {instrumentInfo.InstrumentName}";
                case CloseType.DeleteAllPending:
                    return @"Usuń wszystkie oczekujące";
                case CloseType.DeleteAllPendingForInstrument:
                    return $@"Usuń wszystkie oczekujące dla {instrumentInfo.InstrumentName}";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// The two close types give "Close" and the two delete types give "Delete". Any other value
        /// gives an empty label.
        /// </summary>
        private string GetDefaultCloseButtonText(CloseType closeType)
        {
            switch (closeType)
            {
                case CloseType.CloseAll:
                case CloseType.CloseAllForInstrument:
                    return "Close";
                case CloseType.DeleteAllPending:
                case CloseType.DeleteAllPendingForInstrument:
                    return "Delete";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Refreshes every Formatted property that reads instrumentInfo. FormattedTotalPL is left
        /// out because it depends only on plUnit.
        /// </summary>
        private void RaiseFormattedProperties()
        {
            RaisePropertyChanged(() => FormattedBidPrice);
            RaisePropertyChanged(() => FormattedAskPrice);

            RaisePropertyChanged(() => FormattedTotalAverage);
            RaisePropertyChanged(() => FormattedDayHighPrice);
            RaisePropertyChanged(() => FormattedDayLowPrice);
            RaisePropertyChanged(() => FormattedMarginRequired);
        }

        /// <summary>
        /// Called only from the constructor. Later size-list reloads do not change Size.
        /// </summary>
        private void SetOrderSize()
        {
            // With no instrument info and no configured sizes the list is empty, so one lot is
            // used.
            if (orderSizes.Count == 0)
                Size = 1M;
            else
                Size = orderSizes.First();
        }

        private int GetFractionPlaces()
        {
            // Lot sizes are always handled with two decimal places, so 0.015 rounds to 0.02 under
            // banker's rounding.
            return 2;
        }

        /// <summary>
        /// Requires instrumentInfo to be set, because it dereferences it without a null check.
        /// </summary>
        private void SetViewModelProperties()
        {
            int pipPosition = 0;
            if (soConfig.InstrumentsSettings.TryGetValue(instrumentInfo.InstrumentName, out var instrumentSettings))
            {
                pipPosition = instrumentSettings.PipPosition;
                // Depth of market is shown only when the instrument's settings name a display
                // volume other than None.
                DoMVisibility = instrumentSettings.DisplayDoMVolume != DisplayDoMVolume.None ? Visibility.Visible : Visibility.Collapsed;
            }
            else
            {
                // Default pip position when no instrument settings exist: Digits 5 gives -4,
                // Digits 3 gives -2, and Digits 0 gives 0.
                pipPosition = instrumentInfo.Digits == 0 ? 0 : -instrumentInfo.Digits + 1;
                DoMVisibility = Visibility.Collapsed;
            }
            PipPosition = pipPosition;

            // Height depends on DoMVisibility, which may have just changed, so a resize is
            // requested.
            WeakReferenceMessenger.Default.Send(new ResizeWindowMessage(this, new Size(Width, Height)), InternalId);
        }

        /// <summary>
        /// In Pln mode the money totals are used as they are. Otherwise the pip totals are scaled
        /// by the instrument settings. Example: Digits 5, PipPosition -4 and a raw 125 give 12.5,
        /// and PipsPerDeciLot then gives 1.25.
        /// </summary>
        protected void SetAggregationValues(decimal totalPosition, decimal totalPL, decimal totalPLWithCommission, decimal totalPipsPL, decimal totalPipsPLWithCommission, decimal totalAverage)
        {
            TotalPosition = totalPosition;
            TotalAverage = totalAverage;

            if (this.PLUnit == PLUnit.Pln)
            {
                TotalPL = includeCommission ? totalPLWithCommission : totalPL;
            }
            else
            {
                if (instrumentInfo != null)
                {
                    if (soConfig.InstrumentsSettings.TryGetValue(instrumentInfo.InstrumentName, out var instrumentSettings))
                    {
                        // Scales raw pip P/L by 10^-(Digits + PipPosition). With Digits 5 and
                        // PipPosition -4 the factor is 10^-1, so 125 becomes 12.5. Pips mode then
                        // divides by 10 again.
                        TotalPL = (decimal)Math.Pow(10, -(instrumentInfo.Digits + instrumentSettings.PipPosition)) * (includeCommission ? totalPipsPLWithCommission : totalPipsPL);

                        if (this.PLUnit == PLUnit.PipsPerDeciLot)
                            TotalPL /= 10;
                        return;
                    }
                }
                // No instrument settings are available, so the raw pip value is used unscaled. It
                // is still divided by 10 for Pips mode, the same as the scaled branch.
                TotalPL = totalPipsPL;
                if (this.PLUnit == PLUnit.PipsPerDeciLot)
                    TotalPL /= 10;
            }
        }

        /// <summary>
        /// Every command result reaches every registered panel. The helper both checks and removes
        /// the id, so a result is handled at most once per panel.
        /// </summary>
        public void OnCommandResult(CommandResult commandResult)
        {
            // Results belonging to other panels are ignored. On a match the command id is removed
            // from "commands", and the remaining count tells the keeper how many are still
            // outstanding.
            if(CommandResultExtensions.IsOwnerOfCommandAndDelete(commandResult, commands))
            {
                log.Debug("OnCommandResult - "+commandResult);
                // Called before the notification, with the count of ids still outstanding after
                // the removal above.
                commandProcessKeeper.OnCommandCompleted(commands.Count);

                // The helper decides whether to notify and builds the header, content and error
                // flag from the result and instrument info.
                bool notify = commandResult.GetNotificationText(instrumentInfo, out string header, out string content, out bool error);
                if (notify)
                {
                    ui.Notifications.OrderNotify(commandResult.Ticket, error, header, content);
                }
            }
        }

        /// <summary>
        /// Called on order updates. It re-enables both sides only on a transition into Ready.
        /// </summary>
        public void OnOrdersUpdated()
        {
            // The state is read before OnOrdersUpdated so that only a transition into Ready
            // re-enables both buttons. If it was already Ready, the flags set by the hedging plan
            // are left alone.
            var state = commandProcessKeeper.GetState();

            commandProcessKeeper.OnOrdersUpdated();

            if(state != CommandProcessState.Ready && commandProcessKeeper.IsReadyState())
            {
                IsBuyEnabled = true;
                IsSellEnabled = true;
            }
        }

        /// <summary>
        /// Explicit and empty. This panel reacts to order changes only through OnOrdersUpdated and
        /// OnCommandResult.
        /// </summary>
        void IOrderSink.OnNewOrder(Meta4Order order)
        {
        }

        void IOrderSink.OnModifyOrder(Meta4Order oldOrder, Meta4Order newOrder, bool important)
        {
        }

        void IOrderSink.OnClosedOrder(Meta4Order order)
        {
        }

        /// <summary>
        /// The instrument is unsubscribed only if depth of market was turned on. Every subscription
        /// made in the constructor is undone here, along with the timer, so this instance can be
        /// collected.
        /// </summary>
        public override void Cleanup()
        {
            // Unsubscribes only when depth of market was actually turned on, matching the
            // subscribe in the expand handler.
            if (DoMIsTurnedOn)
                subscriber.UnsubscribeInstrument(InstrumentName);

            eaEnabledTimer.Stop();
            ordersManager.Reload -= AdvancedOrdersManagerReload;
            ordersManager.ActiveOrdersChanged -= OrdersManagerActiveOrderChanged;
            newsService.AccountSettingsChanged -= NewsServiceAccountSettingsChanged;
            commandManager.Unregister(this);
            // Removes every messenger registration of this panel, including the one scoped by
            // InternalId.
            WeakReferenceMessenger.Default.UnregisterAll(this);
            base.Cleanup();
        }
    }
}
