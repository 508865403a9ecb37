/*
 * Keeps the account's advanced orders in memory, saves them through the config object, and
 * forwards order, price-aggregation, timer and message events to one helper per advanced order
 * type. Initialize registers the manager as order and instrument sink and starts a one-second
 * timer. LoadOrders then fills the list and hands running orders to their helpers. Helper
 * callbacks fire only once both ordersLoaded and ordersValidated are set, and validation happens
 * on the first orders update after a load. Received messages are either shown in the UI or passed
 * on to this manager's own observers.
 */
using BelvaNex.Forex;
using NLog;
using SmartOrders.MT4;
using SmartOrders.Orders;
using SmartOrders.Enums;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;
using SmartOrders.UI;
using DoM.ProxyBridge.Data;
using CommunityToolkit.Mvvm.Messaging;
using SmartOrders.UI.Messages;
using SmartOrders.Messages;

namespace SmartOrders.Domain
{
    public class AdvancedOrdersManager : IAdvancedOrdersManager, IOrderSink, IInstrumentSink, IMessageVisitor
    {
        private readonly IOrdersProvider ordersProvider;
        private readonly IInstrumentInfoProvider instrumentProvider;
        private readonly ICommandManager commandManager;
        private readonly IAdvancedOrdersConfig ordersConfig;
        private readonly IUI ui;
        private readonly IQuoteAggregator quoteAggregator;
        
        public event Action Reload;
        public event Action<int> ActiveOrdersChanged;

        public CapitalHelper Capital { get; private set; } 

        /// <summary>
        /// Set by the first orders update after a load, once helpers are subscribed and have
        /// validated their active orders; LoadOrders resets it.
        /// </summary>
        private bool ordersValidated = false;
        /// <summary>
        /// True from the end of LoadOrders until the next reload; together with ordersValidated it
        /// gates every helper callback.
        /// </summary>
        private bool ordersLoaded = false;

        /// <summary>
        /// The live list shared with callers of GetOrders; LoadOrders replaces it as a whole, while
        /// SetOrders and GetOrCreateOrder edit it in place.
        /// </summary>
        private List<AdvancedOrder> advancedOrders;

        /// <summary>
        /// One helper per order type; RegisterHelper uses Dictionary.Add, so it throws on a
        /// duplicate type.
        /// </summary>
        private Dictionary<AdvancedOrderType, IAdvancedOrdersHelper> orderHelpers;

        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Holds only the subscription from the latest Subscribe(IObservable) call; an earlier
        /// token is overwritten.
        /// </summary>
        private IDisposable unsubscriber;
        /// <summary>
        /// Receivers of Notify; Subscribe adds each observer at most once.
        /// </summary>
        private List<IObserver<Message>> observers;

        public AdvancedOrdersManager(IOrdersProvider ordersProvider, IInstrumentInfoProvider instrumentProvider,
                                     ICommandManager commandManager, IUI ui, IQuoteAggregator quoteAggregator,
                                     IAdvancedOrdersConfig aoc)
        {
            this.ordersProvider = ordersProvider;
            this.instrumentProvider = instrumentProvider;
            this.commandManager = commandManager;
            this.ordersConfig = aoc;
            this.quoteAggregator = quoteAggregator;
            this.ui = ui;
            this.observers = new List<IObserver<Message>>();
            this.orderHelpers = new Dictionary<AdvancedOrderType, IAdvancedOrdersHelper>();
            Capital = new CapitalHelper();
            advancedOrders = new List<AdvancedOrder>(); 
        }

        /// <summary>
        /// A DispatcherTimer ticks on the dispatcher of the thread that created it, so helper time
        /// execution runs on the thread that called Initialize; the timer is not stored or stopped
        /// here.
        /// </summary>
        private void RunCloseTimer()
        {
            DispatcherTimer dt = new DispatcherTimer();
            dt.Interval = TimeSpan.FromSeconds(1);
            dt.Tick += new EventHandler(CloseTimerTick);
            dt.Start();
        }
        private void CloseTimerTick(object? sender, EventArgs e)
        {
            
            if (ordersValidated && ordersLoaded)
            {
                // run execute timer
                foreach (IAdvancedOrdersHelper aoh in orderHelpers.Values)
                {
                    ITimeExecutor? ti = aoh as ITimeExecutor;
                    if (ti != null)
                    {
                        // Each time-driven helper gets the local wall-clock time about once per
                        // second, but only after orders are loaded and validated.
                        ti.Execute(DateTime.Now);
                    }
                }
            }
        }
        /// <summary>
        /// Writes the whole in-memory list, so any caller that changes one order's state saves all
        /// orders at once.
        /// </summary>
        private void SaveOrdersToConfig()
        {
            ordersConfig.SaveOrders(advancedOrders);
        }

        #region IAdvancedOrdersManager Members

        public IEnumerable<AdvancedOrderType> AdvancedOrderTypes
        {
            get
            {
                return orderHelpers != null ? orderHelpers.Keys : null;
            }
        }

        /// <summary>
        /// Call after the constructor and before events are expected; it subscribes this instance
        /// to all orders and instruments and starts the timer.
        /// </summary>
        public void Initialize()
        {
            if (advancedOrders == null) throw new ArgumentNullException("advancedOrders");

            ordersProvider.RegisterAll(this, true); // register as order manager in manager list ..
            instrumentProvider.RegisterAll(this, true); // ..and as instrument manager as well ..

            RunCloseTimer();
        }

        public void LoadOrders(int accountNumber, bool isDemo)
        {
            // Reload is raised before the flags are cleared and the new orders read, so listeners
            // see it while the old list is still in place.
            OnEvent(Reload);
            // Clearing both flags blocks timer, order and capital callbacks to helpers while their
            // order sets are rebuilt.
            ordersValidated = false;
            ordersLoaded = false;
            ordersConfig.LoadOrders(accountNumber, isDemo);
            advancedOrders = ordersConfig.GetOrders();
            if (advancedOrders == null) throw new ArgumentNullException("advancedOrders");
            // Helpers must be registered before this call; orders whose type has no registered
            // helper are loaded but not handed to any helper.
            ClearHelpers();
            RegisterRunningAOsToHelpers();
            OnEvent(ActiveOrdersChanged, ActiveOrdersCount);
            // ordersValidated stays false here; the next IOrderSink.OnOrdersUpdated subscribes the
            // helpers and validates their orders before callbacks resume.
            ordersLoaded = true;
        }

        private void ClearHelpers()
        {
            foreach(IAdvancedOrdersHelper aoh in orderHelpers.Values)
            {
                aoh.Clear();
            }
        }
        private void RegisterRunningAOsToHelpers()
        {
            foreach (var ao in advancedOrders)
            {
	           if (ao.IsRunning)
	           {
	               IAdvancedOrdersHelper? aoh = null;
	               // Only running orders go to helpers; paused ones stay in the list and are not
	               // counted by ActiveOrdersCount.
	               if (orderHelpers.TryGetValue(ao.AdvancedOrderType, out aoh))
	               {
                       aoh.AddOrder(ao);
	               }
	           }
            }
        }

        /// <summary>
        /// Removal, addition and update run in that order: orders added here get IsModified
        /// cleared, so the update step only copies into orders already held. The merged list is
        /// then saved.
        /// </summary>
        public void SetOrders(List<AdvancedOrder> newOrders)
        {
            if (newOrders == null) throw new ArgumentNullException("newOrders");

            RemoveObsoleteOrders(newOrders);
            AddNewOrders(newOrders);
            UpdateExistingOrders(newOrders);

            SaveOrdersToConfig();
        }

        /// <summary>
        /// Each incoming entry flagged IsModified is copied into the held order with the same ID,
        /// and its flag is cleared before the copy.
        /// </summary>
        private void UpdateExistingOrders(List<AdvancedOrder> newOrders)
        {
            var modified = from mod in newOrders
                           where (mod.IsModified == true)
                           select mod;
            if (modified != null)
            {
                log.Debug("-------------------------Updating existing order: " + String.Join(", ", modified));

                foreach (var ao in modified)
                {
                    ao.IsModified = false;
                    advancedOrders.Find(x => x.ID == ao.ID).DeepCopyFrom(ao);
                }
            }
        }

        private void AddNewOrders(List<AdvancedOrder> newOrders)
        {
            // Except compares using AdvancedOrder equality, so an entry counts as new only if no
            // held order equals it; with held orders A and B and a new list of B and C, only C is
            // appended.
            var added = newOrders.Except(advancedOrders);
            if (added != null)
            {
                foreach (var aa in added)
                {
                    aa.IsModified = false;
                    advancedOrders.Add(aa);
                }
            }
        }

        private void RemoveObsoleteOrders(List<AdvancedOrder> newOrders)
        {
            // Orders held but absent from the new list are collected by ID, and every held order
            // with one of those IDs is removed, including any others sharing that ID.
            var removed = from rem in advancedOrders.Except(newOrders)
                          select rem.ID;

            var setToRemove = new HashSet<long>(removed);

            advancedOrders.RemoveAll(x => setToRemove.Contains(x.ID));
        }

        /// <summary>
        /// A modified order is saved with its flag cleared before its helper starts it; the count
        /// event fires even when no helper handles the type.
        /// </summary>
        public void ActivateOrder(AdvancedOrder ao)
        {
            if (ao.IsModified)
            {
                ao.IsModified = false;
                SaveOrdersToConfig();
            }

            if (orderHelpers.ContainsKey(ao.AdvancedOrderType))
            {
                orderHelpers[ao.AdvancedOrderType].Start(ao);
            }
            OnEvent(ActiveOrdersChanged, ActiveOrdersCount);
        }

        /// <summary>
        /// Nothing is saved here, and the count event fires whether or not a helper exists for the
        /// type.
        /// </summary>
        public void PauseOrder(AdvancedOrder ao)
        {
            if (orderHelpers.ContainsKey(ao.AdvancedOrderType))
            {
                orderHelpers[ao.AdvancedOrderType].Pause(ao);
            }
            OnEvent(ActiveOrdersChanged, ActiveOrdersCount);
        }

        /// <summary>
        /// Returns the internal list itself, so a caller's changes affect the manager directly but
        /// reach the config only on a later save.
        /// </summary>
        public List<AdvancedOrder> GetOrders()
        {
            return advancedOrders;
        }
        /// <summary>
        /// Throws ArgumentNullException when no order has the ID; TryGetOrder returns null instead.
        /// </summary>
        public AdvancedOrder GetOrder(long id)
        {
            var ret = advancedOrders.Find(o => o.ID == id);
	        if (ret == null) throw new ArgumentNullException("ao");
            return ret;
        }
        public AdvancedOrder? TryGetOrder(long id)
        {
            return advancedOrders.Find(o => o.ID == id);
        }

        /// <summary>
        /// A new order from orderCreateFunc is appended, while an existing one is passed to
        /// updateOrder; neither path saves the config or raises ActiveOrdersChanged.
        /// </summary>
        public AdvancedOrder GetOrCreateOrder(long id, Func<AdvancedOrder> orderCreateFunc, Action<AdvancedOrder> updateOrder)
        {
            AdvancedOrder? ret = TryGetOrder(id);

            if (ret == null)
            {
                ret = orderCreateFunc.Invoke();
                advancedOrders.Add(ret);
            }
            else
            {
                updateOrder.Invoke(ret);
            }
            return ret;
        }

        /// <summary>
        /// Creation is delegated to the helper for the requested type, and null is returned if none
        /// is registered; the order is not added to the list here.
        /// </summary>
        public AdvancedOrder MakeOrder(AdvancedOrderParameters parameters)
        {
            if (parameters == null) throw new ArgumentNullException("parameters");

            AdvancedOrder? ret = null;

            IAdvancedOrdersHelper? helper = null;
            if (orderHelpers.TryGetValue(parameters.OrderType, out helper))
                ret = helper.MakeOrder(parameters);

            return ret;
        }

        /// <summary>
        /// Provider order events reach only helpers that implement the matching interface, and only
        /// once orders are loaded and validated; OnModifyOrder and OnClosedOrder follow the same
        /// pattern.
        /// </summary>
        public void OnNewOrder(Meta4Order order)
        {
            if (ordersValidated && ordersLoaded)
            {
                // tell all interested order helpers
                foreach (IAdvancedOrdersHelper aoh in orderHelpers.Values)
                {
                    INewOrdersSensitive? nos = aoh as INewOrdersSensitive;
                    if (nos != null)
                    {
                        nos.OnNewOrder(order);
                    }
                }
            }
        }

        public void OnModifyOrder(Meta4Order oldOrder, Meta4Order newOrder, bool important)
        {
            if (ordersValidated && ordersLoaded)
            {
                // tell all interested order helpers
                foreach (IAdvancedOrdersHelper aoh in orderHelpers.Values)
                {
                    IModifiedOrderSensitive? nos = aoh as IModifiedOrderSensitive;
                    if (nos != null)
                    {
                        nos.OnModifyOrder(oldOrder, newOrder, important);
                    }
                }
            }
        }

        public void OnClosedOrder(Meta4Order order)
        {
            if (ordersValidated && ordersLoaded)
            {
                // tell all interested order helpers
                foreach (IAdvancedOrdersHelper aoh in orderHelpers.Values)
                {
                    IClosedOrderSensitive? nos = aoh as IClosedOrderSensitive;
                    if (nos != null)
                    {
                        nos.OnClosedOrder(order);
                    }
                }
            }
        }

        #endregion

        #region IOrderSink Members

        /// <summary>
        /// Capital is updated on every orders update, even before a load, while the
        /// subscribe-and-validate step runs once per load.
        /// </summary>
        void IOrderSink.OnOrdersUpdated()
        {
            UpdateCapital();

            if (!ordersValidated && ordersLoaded)
            {
                // tell all interested order helpers to subscribe
                foreach (IAdvancedOrdersHelper aoh in orderHelpers.Values)
                {
                    // Each helper is subscribed before it validates its active orders, and
                    // ordersValidated is set only after every helper has done both.
                    Subscribe(aoh);
                    aoh.ValidateActiveOrders();
                }

                ordersValidated = true;
                log.Debug("Set orders validated to true");
            }
        }
        /// <summary>
        /// Totals come from a full pass over the provider's orders. Each order's PnL is profit plus
        /// commission plus swap: profit 10, commission -2 and swap -0.5 give 7.5. The totals keep
        /// costs separate from profit.
        /// </summary>
        private void UpdateCapital()
        {
            // get all orders from provider ..
            decimal swap = 0.0m;
            decimal commission = 0.0m;
            decimal profit = 0.0m;
            var orders = ordersProvider.GetOrders();
            foreach (Meta4Order o in orders)
            {
                swap += o.Swap;
                commission += o.Commission;
                profit += o.Profit;
                Capital.UpdateOrderPnL(o.Order, o.Profit + o.Commission + o.Swap);
            }
            Capital.UpdateTotalCosts(swap, commission);
            Capital.UpdateTotalPnL(profit);
        }
        #endregion

        #region IInstrumentSink Members

        public void OnPriceChanged(string instrumentName, decimal bid, decimal ask, decimal spread, decimal marginRequired)
        {
        }
        public void OnInfoChanged(InstrumentInfo info)
        {
        }
        public void OnAggregationChanged
        (
            decimal totalPosition,
            decimal totalPL,
            decimal totalPLWithCommission,
            decimal totalPipsPL,
            decimal totalPipsPLWithCommission,
            decimal totalAverage,
            decimal balance
        )
        {
            // The balance is stored on every aggregation update; capital-based helpers run only
            // when orders are loaded and validated.
            Capital.UpdateBlance(balance);

            if (ordersValidated && ordersLoaded)
            {

                foreach (IAdvancedOrdersHelper aoh in orderHelpers.Values)
                {
                    ICapitalExecutor? ce = aoh as ICapitalExecutor;
                    if (ce != null)
                    {
                        ce.ExecuteOnCapital();
                    }
                }
            }
        }

        public void OnDepthOfMarketChanged(OrderBookPacket orderBook) { }
        public void OnSubcribedDoMInstrument() { }
        public void OnUnsuscribedDoMInstrument(bool connectionFailed) { }

        #endregion

        #region IObservable<Message> Members

        /// <summary>
        /// Returns a new Unsubscriber on every call, even when the observer was already in the
        /// list.
        /// </summary>
        public IDisposable Subscribe(IObserver<Message> observer)
        {
            // Check whether observer is already registered. If not, add it and save token.
            if (!observers.Contains(observer))
                observers.Add(observer);
            return new Unsubscriber(observers, observer);
        }

        /// <summary>
        /// Delivers synchronously to observers in the order they subscribed, on the caller's
        /// thread.
        /// </summary>
        public void Notify(Message message)
        {
            foreach (IObserver<Message> observer in observers)
            {
                observer.OnNext(message);
            }
        }

        public void Subscribe(IObservable<Message> observable)
        {
            if (observable != null)
                unsubscriber = observable.Subscribe(this);
        }

        /// <summary>
        /// Must follow a Subscribe call with a non-null observable, since it disposes the stored
        /// subscription.
        /// </summary>
        public void Unsubscribe()
        {
            unsubscriber.Dispose();
        }

        #endregion

        #region IObserver<Message> Members

        public void OnCompleted()
        {
            Unsubscribe();
        }

        public void OnError(Exception error)
        {
            log.Error("An error has occured: {0}", error.Message);
        }

        public void OnNext(Message message)
        {
            message.Visit(this);
        }

        #endregion

        #region IMessageVisitor Members

        /// <summary>
        /// A successful message saves all orders before routing. Window receivers get a UI
        /// notification, OrderManager receivers are passed on to this manager's observers, and
        /// other receivers get neither; the count event fires in every case.
        /// </summary>
        public void VisitWindowMessage(WindowMessage message)
        {
            if (message.Successful)
            {
                SaveOrdersToConfig();
            }
            switch (message.MessageReceiver)
            {
                case MessageReceiver.Window:
                    ui.Notifications.Notify(message.NotifyIcon, message.Caption, message.Text);
                    break;
                case MessageReceiver.OrderManager:
                    Notify(message);
                    break;
            }
            OnEvent(ActiveOrdersChanged, ActiveOrdersCount);
        }

        /// <summary>
        /// Saving and the count event happen only when SaveConfig is set, but the message is always
        /// passed on and the management bar re-enabled.
        /// </summary>
        public void VisitRefreshMessage(RefreshMessage message)
        {
            if (message.SaveConfig)
            {
                SaveOrdersToConfig();
                OnEvent(ActiveOrdersChanged, ActiveOrdersCount);
            }
            Notify(message);

            // enable advanced management bar after each refresh
            WeakReferenceMessenger.Default.Send(new AdvMgmtBarEnableMessage(true));
        }

        #endregion

        /// <summary>
        /// Scans the list on each read to count running orders; returns zero when the list is null.
        /// </summary>
        public int ActiveOrdersCount
        {
            get
            {
                if (advancedOrders != null)
                {
                    return advancedOrders.Where(ao => ao.IsRunning).Count();
                }
                else
                    return 0;
            }
        }

        /// <summary>
        /// Throws ArgumentException if the type already has a helper.
        /// </summary>
        public void RegisterHelper(AdvancedOrderType aot, IAdvancedOrdersHelper aoh)
        {
            orderHelpers.Add(aot, aoh);
        }

        /// <summary>
        /// Both OnEvent overloads skip raising when nothing is subscribed, since an event with no
        /// handlers is null.
        /// </summary>
        private void OnEvent(Action action)
        {
            if (action != null)
                action();
        }

        private void OnEvent<T>(Action<T> action, T value)
        {
            if (action != null)
                action(value);
        }
    }
}
