/*
 * Backs the advanced-orders panel for one instrument. The constructor takes its collaborators from
 * an AdvancedFunctionsMessage and registers as an instrument and order sink. It subscribes to the
 * orders manager's message stream, builds the sorted list of order types and loads the stored
 * orders through the converter. A one-second timer then polls whether experts are enabled.
 * Commands add, remove, activate and pause orders by list index and report changes through
 * ListModifiedMessage and the content-changed flag. Manager messages are dispatched back through
 * the visitor methods, sink events are forwarded to each order view model that implements the same
 * sink, and Cleanup undoes the registrations.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Windows.Threading;
using NLog;
using SmartOrders.Orders;
using SmartOrders.MT4;
using SmartOrders.UI.Messages;
using SmartOrders.Messages;
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.Input;
using SmartOrders.Config;
using BelvaNex.Forex.Windows.Controls;


namespace SmartOrders.UI.ViewModels
{
    public class AdvancedOrdersViewModel : ViewModel, IInstrumentSink, IOrderSink, IDisposable, IObserver<Message>, IMessageVisitor
    {
        private static NLog.Logger log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Initialised to 2 in the constructor by writing the field directly, so no change
        /// notification is raised for that first value.
        /// </summary>
        private int lotSizeFractionPlaces;
        private bool miniLots = false;
        /// <summary>
        /// Taken from the config. It stays null when the message carries no SOConfig, and is still
        /// passed to the converter in that case.
        /// </summary>
        protected Dictionary<string, InstrumentSettings> instrumentsSettings;
        /// <summary>
        /// Subscription token returned by the orders manager. Unsubscribe disposes it.
        /// </summary>
        private IDisposable unsubscriber;
        private readonly IInstrumentInfoProvider instrumentInfoProvider;
        private readonly IAdvancedOrdersManager ordersManager;
        private readonly IAdvancedOrdersConventer orderConventer;
        private readonly IQuoteAggregator quoteAggregator;
        private readonly IOrdersProvider ordersProvider;
        private readonly ISOConfig soConfig;
        private DispatcherTimer eaEnabledTimer;
        /// <summary>
        /// Starts true, so the first tick sends an EAEnabledChangedMessage only if the provider
        /// reports false.
        /// </summary>
        private bool eaEnabled;
        /// <summary>
        /// Used as the messenger token for dialog messages, so only recipients registered under
        /// this id receive them.
        /// </summary>
        public readonly string InternalId;


        /// <summary>
        /// List-level change flag. Add and remove set it, SaveAllExecuted clears it, and
        /// OnActivateOrder combines it with the per-order IsModified flags.
        /// </summary>
        private bool modified;
        public ObservableCollection<AdvancedOrderViewModel> Orders {
            get => orders;
            // A null value is ignored and the previous collection is kept.
            set {
                if (value != null) {
                    orders = value;
                    RaisePropertyChanged(() => Orders);
                }
            }
        }
        
        private string instrument;
        private ObservableCollection<AdvancedOrderViewModel> orders;
        private ObservableCollection<AdvancedOrderTypeViewModel> orderTypes;
        private ObservableCollection<decimal> orderSizes;

        public ObservableCollection<AdvancedOrderTypeViewModel> OrderTypes => orderTypes;

        public AdvancedOrderViewModel SelectedOrder
        {
            get { return selectedOrder; }
            set
            {
                // A null value is ignored, so this setter cannot clear the selection.
                if (value != null)
                {
                    selectedOrder = value;
                    RaisePropertyChanged(() => SelectedOrder);
                }
            }
        }
        private AdvancedOrderViewModel selectedOrder;

        public string Instrument
        {
            get => instrument;
            set
            {
                if (instrument != value)
                {
                    instrument = value;
                    RaisePropertyChanged(() => Instrument);
                }
            }
        }

        public int LotSizeFractionPlaces
        {
            get => lotSizeFractionPlaces;
            set {
                if (lotSizeFractionPlaces != value)
                {
                    lotSizeFractionPlaces = value;
                    RaisePropertyChanged(() => LotSizeFractionPlaces);
                }
            }
        }

        public ObservableCollection<decimal> OrderSizes { get => orderSizes; 
            private set { 
                if(orderSizes != value) {
                    orderSizes = value;
                    RaisePropertyChanged(() => OrderSizes);
                }
            } }

        /// <summary>
        /// Row index last selected, activated or paused. LoadAllOrders passes it as the first value
        /// of its ListModifiedMessage.
        /// </summary>
        int lastIndex = 0;

        #region Contructors

        public AdvancedOrdersViewModel(AdvancedFunctionsMessage msg)
        {
            if (!IsInDesignMode)
            {
                Instrument = msg.Instrument;
            }
            InternalId = msg.InternalId;
            lotSizeFractionPlaces = 2;

            orderSizes = new ObservableCollection<decimal>();
            foreach (decimal os in msg.OrderSizes) 
                orderSizes.Add(os);
            // Registers through the provider's IManager view. Cleanup reverses this with
            // UnregisterAll.
            if (msg.InstrumentInfoProvider != null)
            {
                instrumentInfoProvider = msg.InstrumentInfoProvider;
                ((IManager<string, IInstrumentSink>)instrumentInfoProvider).RegisterAll((IInstrumentSink)this, true);
            }

            if (msg.AdvancedOrdersManager != null)
            {
				ordersManager = msg.AdvancedOrdersManager;

                var orderTypesVM = new List<AdvancedOrderTypeViewModel>();
                if (ordersManager.AdvancedOrderTypes != null)
                {
                    foreach (var type in ordersManager.AdvancedOrderTypes)
                        orderTypesVM.Add(new AdvancedOrderTypeViewModel(type));
                }
                // Sorted by long description, the same text AdvancedOrderTypeViewModel.ToString
                // shows, so the picker lists types alphabetically. The list is empty when the
                // manager has no types and stays null when there is no manager.
                orderTypes = new ObservableCollection<AdvancedOrderTypeViewModel>(
                    orderTypesVM.OrderBy(o => o.Type.GetLongDescription()));

                // The manager is an IObservable of Message, and its messages arrive in OnNext.
                Subscribe(ordersManager);
            }

            if (msg.OrdersProvider != null)
            {
                ordersProvider = msg.OrdersProvider;
                ((IManager<string, IOrderSink>)ordersProvider).RegisterAll((IOrderSink)this, true);
            }

            quoteAggregator = msg.QuoteAggregator;

            if (msg.SOConfig != null) {
                soConfig = msg.SOConfig;
               	instrumentsSettings = soConfig.InstrumentsSettings;
            }

            // Built after every provider has been read. Any provider missing from the message is
            // passed as null.
            orderConventer = new AdvancedOrdersConventer(instrumentInfoProvider, quoteAggregator, ordersProvider, instrumentsSettings);

            // Settings changes refill OrderSizes through OnSettingsUpdated.
            WeakReferenceMessenger.Default.Register<SettingsUpdateMessage>(this, OnSettingsUpdated);
            AddOrder = new RelayCommand<object>(OnAddOrder);
            RemoveOrder = new RelayCommand<object>(OnRemoveOrder);
            ActivateOrder = new RelayCommand<object>(OnActivateOrder);
            PauseOrder = new RelayCommand<object>(OnPauseOrder);

            SelectionChanged = new RelayCommand<object>(OnSelectionChanged);

            // An empty list exists first. LoadAllOrders then replaces it through the Orders
            // setter.
            orders = new ObservableCollection<AdvancedOrderViewModel>();
            
            // Needs ordersManager and orderConventer to be assigned already, which is why it
            // follows them. The freshly loaded list is then reported as unchanged.
            LoadAllOrders();
            SendContentChanged(false);
            


            eaEnabled = true;
            // A DispatcherTimer ticks on the dispatcher's thread at ContextIdle priority, so the
            // message below is sent from the UI thread.
            eaEnabledTimer = new DispatcherTimer(DispatcherPriority.ContextIdle)
            {
                Interval = TimeSpan.FromSeconds(1)
            };
            eaEnabledTimer.Tick += (o, ea) =>
            {
                bool newValue = instrumentInfoProvider.IsExpertsEnabled;
                // Sends only on a change. With the state false on ticks 1–3 and true on tick 4,
                // messages go out on tick 1 and tick 4.
                if (eaEnabled != newValue)
                {
                    eaEnabled = newValue;
                    WeakReferenceMessenger.Default.Send(new EAEnabledChangedMessage(eaEnabled));
                }
            };
            eaEnabledTimer.Start();
            

        }

        #endregion

        /// <summary>
        /// Clears only the list-level flag. Each order's own IsModified is not touched here.
        /// </summary>
        public void SaveAllExecuted()
        {
            modified = false;
        }


        /// <summary>
        /// Rebuilds every order view model from the manager's stored orders, replacing the whole
        /// Orders collection rather than updating rows in place.
        /// </summary>
        private void LoadAllOrders()
        {
            log.Debug("Load All Orders has been called");
            var list = ordersManager.GetOrders();
            foreach(var order in list) log.Debug(order.ToString);
            Orders = orderConventer.CreateAdvancedOrderViewModels(list);
            WeakReferenceMessenger.Default.Send(new ListModifiedMessage(lastIndex, Orders.Count));
        }

        #region Commands

        public RelayCommand<object> AddOrder { get; private set; }
        public RelayCommand<object> RemoveOrder { get; private set; }
        public RelayCommand<object> ActivateOrder { get; private set; }
        public RelayCommand<object> PauseOrder { get; private set; }
        public RelayCommand<object> SelectionChanged { get; private set; }

        protected void OnAddOrder(object obj)
        {
            if (obj is AdvancedOrderTypeViewModel
                orderTypeViewModel)
            {
                try
                {
                    // A type not listed in the switch leaves parameters at default, which is null,
                    // and that null is passed on to MakeOrder.
                    var parameters = default(AdvancedOrderParameters);
                    var advancedOrder = default(AdvancedOrder);
                    var ovm = default(AdvancedOrderViewModel);

                    switch (orderTypeViewModel.Type)
                    {
                        case AdvancedOrderType.OneCancelsTheOther:
                            // A one-cancels-the-other order is tied to this panel's instrument.
                            // The close-on types take only the type itself.
                            parameters = new OcoParameters(instrument);
                            break;
                        case AdvancedOrderType.CloseOnTime:
                        case AdvancedOrderType.CloseOnEquity:
                        case AdvancedOrderType.CloseOnResult:
                            parameters = new AdvancedOrderParameters(orderTypeViewModel.Type);
                            break;
                        default:
                            break;
                    }

                    advancedOrder = ordersManager.MakeOrder(parameters);
                    ovm = orderConventer.CreateAdvancedOrderViewModel(advancedOrder);
                    if (ovm != null)
                    {
                        // A new order starts as modified, so it shows the "*" marker until it is
                        // saved.
                        ovm.IsModified = true;
                        orders.Add(ovm);
                    }
                }
                catch(Exception ex)
                {
                    // A failure while creating the order is only logged, and no row is added.
                    log.Debug(ex.Message);
                }
                
                
            }
            // These steps run even when obj is not an order type or creation failed. Both values
            // in the message are the count after the add, so adding to 3 orders sends (4, 4).
            SendContentChanged(true);
            modified = true;
            WeakReferenceMessenger.Default.Send(new ListModifiedMessage(orders.Count, orders.Count));
        }

        protected void OnRemoveOrder(object selectedOrder)
        {
            // The command parameter is expected to be a boxed int row index. An out-of-range index
            // does nothing.
            var index = (int)selectedOrder;

            if (index < orders.Count() && index >= 0)
            {
                if (orders[index].IsRunning)
                {
                    // A running order cannot be removed. The user gets a warning dialog routed by
                    // InternalId instead.
                    var message = new MDialogMessage("Nie można usunąć aktywnego zlecenia.\nAby usunąć zlecenie należy je najpierw zatrzymać", null);
                    message.Caption = "Błąd w usuwaniu zlecenia.";
                    message.Icon = BreDialogBoxIcon.Warning;
                    WeakReferenceMessenger.Default.Send(message, InternalId);
                }
                else
                {
                    orders.RemoveAt(index);
                    SendContentChanged(true);
                    modified = true;
                    // Sends the removed index and the new count. Removing row 1 of 3 sends (1, 2).
                    WeakReferenceMessenger.Default.Send(new ListModifiedMessage(index, orders.Count));
                }
            }
        }

        protected void OnActivateOrder(object selectedOrder)
        {
            var index = (int)selectedOrder;

            var aovm = TryGetAdvancedOrderVM(index);
            if (aovm != null && !aovm.IsRunning)
            {
                lastIndex = index;

                // Uses the existing manager order with this ID and copies the view model's edits
                // onto it. If there is none, the converter creates a new order from the view
                // model.
                var advancedOrder = ordersManager.GetOrCreateOrder(aovm.ID,
                    () => orderConventer.CreateAdvancedOrder(aovm),
                    o => orderConventer.UpdateAdvancedOrder(aovm, o));
                // An OCO order disables the management bar before activation.
                if (advancedOrder is OCO)
                    WeakReferenceMessenger.Default.Send(new AdvMgmtBarEnableMessage(false));

                ordersManager.ActivateOrder(advancedOrder);
            }
            // Runs for any index. The content-changed state is true if any order is still marked
            // modified or the list itself changed.
            SendContentChanged(Orders.Where(o=>o.IsModified).Any()||modified);
        }

        /// <summary>
        /// Returns null for an out-of-range index, which the activate and pause handlers treat as
        /// doing nothing.
        /// </summary>
        private AdvancedOrderViewModel? TryGetAdvancedOrderVM(int index){
            if (index >= 0 && index < orders.Count())
                return orders[index];
            else
                return null;
        }

        protected void OnPauseOrder(object selectedOrder)
        {
            var index = (int)selectedOrder;

            var aovm = TryGetAdvancedOrderVM(index);
            if (aovm != null && aovm.IsRunning){   
                lastIndex = index;
                
                // A running order is expected to already exist in the manager, because activation
                // created or updated it there.
                var advancedOrder = ordersManager.TryGetOrder(aovm.ID);
                Debug.Assert(advancedOrder != null);

                if (advancedOrder is OCO)
                    WeakReferenceMessenger.Default.Send(new AdvMgmtBarEnableMessage(false));

                ordersManager.PauseOrder(advancedOrder);
            }
        }

        protected void OnSelectionChanged(object obj)
        {
            var index = (int)obj;
            // Only a valid index is remembered.
            if (index < orders.Count() && index >= 0)
            {
                lastIndex = index;
            }
        }
        #endregion

        #region InstrumentSink Implementation

        public void OnPriceChanged(string instrumentName, decimal bid, decimal ask, decimal spread, decimal marginRequired)
        {
            
        }

        public void OnInfoChanged(InstrumentInfo info)
        {
            
        }
        public void OnAggregationChanged(decimal totalPosition, decimal totalPL, decimal totalPLWithCommission, decimal totalPipsPL, decimal totalPipsPLWithCommission, decimal totalAverage, decimal balance)
        {
            // Forwarded only to orders that implement IInstrumentSink. Other orders are skipped.
            foreach(var order in Orders){
                var instrumentSink = order as IInstrumentSink;
                if(instrumentSink != null){
                    instrumentSink.OnAggregationChanged(totalPosition, totalPL, totalPLWithCommission, totalPipsPL, totalPipsPLWithCommission, totalAverage, balance);
                }
            }
        }
        public void OnDepthOfMarketChanged(DoM.ProxyBridge.Data.OrderBookPacket orderBook)
        {
        }
        public void OnSubcribedDoMInstrument()
        {

        }

        public void OnUnsuscribedDoMInstrument(bool connectionFailed)
        {
        }

        #endregion

        #region Observer implementation

        public void Subscribe(IObservable<Message> provider)
        {
            // A null provider leaves unsubscriber unset.
            if (provider != null)
                unsubscriber = provider.Subscribe(this);
        }

        public void Unsubscribe()
        {
            unsubscriber.Dispose();
        }

        /// <summary>
        /// The manager ended its stream, so the subscription is disposed.
        /// </summary>
        public void OnCompleted()
        {
            log.Debug("View model has stopped observing Advanced Order Manager.");
            Unsubscribe();
        }

        public void OnError(Exception error)
        {
            log.Debug("An error has occured: {0}", error.Message);
        }

        public void OnNext(Message message)
        {
            // Double dispatch: the message calls the Visit method that matches its own type, such
            // as VisitWindowMessage or VisitRefreshMessage.
            message.Visit(this);
        }

        public void VisitWindowMessage(WindowMessage message){
            var msg = new MDialogMessage(message.Text, null);
            msg.Caption = message.Caption;

            // A successful result uses the information icon. Any other result uses the warning
            // icon.
            if (message.Successful)
            {
                msg.Icon = BreDialogBoxIcon.Information;
            }
            else
            {
                msg.Icon = BreDialogBoxIcon.Warning;
            }
            
            WeakReferenceMessenger.Default.Send(msg, InternalId);
        }

        public void VisitRefreshMessage(RefreshMessage message)
        {
            log.Debug("VisitRefreshMessage called");
            // An OrderID of 0 names no order, and nothing is reloaded.
            if (message.OrderID != 0)
            {   
                LoadOrder(message.OrderID);
            }
        }

        private void LoadOrder(long id)
        {
            log.Debug("Load Order has been called");
            var aovm = Orders.FirstOrDefault(vm => vm.ID == id);
            var advancedOrder = ordersManager.TryGetOrder(id);
            

            // Both the row and the manager's order are needed to update the row. If either is
            // missing, the error is logged and the list is left as it is.
            if (aovm == null || advancedOrder == null) {
                log.Error("aovm or order is null. AOVM: {0}, AO: {1}", 
                    aovm == null? "null" : "not null",
                    advancedOrder == null? "null" : "not null");
                return;
            }
            foreach (var o in orders) log.Debug(o);
            // Updates the existing view model in place, so the row keeps its identity in Orders.
            orderConventer.UpdateAdvancedOrderViewModel(advancedOrder, aovm);
            foreach (var o in orders) log.Debug(o);
            // The index of the updated row lets the list refresh just that row.
            var index = Orders.IndexOf(vm => vm.ID == aovm.ID);
            WeakReferenceMessenger.Default.Send(new ListModifiedMessage(index, orders.Count));
        }

        public void SaveAllOrders()
        {
            log.Debug("Saving all orders");
            foreach (var o in Orders) log.Debug(o.ToString);

            // Converts every row into an order and replaces the manager's whole set. The reload
            // then rebuilds the rows from what the manager holds.
            ordersManager.SetOrders(orderConventer.CreateAdvancedOrders(Orders));
            LoadAllOrders();
            log.Debug("Orders have been loaded");
            foreach (var o in Orders) log.Debug(o.ToString);
        }

        private void OnSettingsUpdated(object sender, SettingsUpdateMessage msg)
        {
            // Refills the same collection instance, so bindings see the change through collection
            // events and no property change is needed.
            orderSizes.Clear();
            foreach(decimal os in msg.OrderOptions.OrderSizes)
                orderSizes.Add(os);
        }

        private bool IsXtbInstrument() => Instrument.EndsWith(".f");

        /// <summary>
        /// This and the three handlers below forward each order event only to orders that implement
        /// IOrderSink.
        /// </summary>
        public void OnNewOrder(Meta4Order order)
        {
            foreach (var order_ in Orders)
            {
                var instrumentSink = order_ as IOrderSink;
                if (instrumentSink != null)
                {
                    instrumentSink.OnNewOrder(order);
                }
            }
        }

        public void OnModifyOrder(Meta4Order oldOrder, Meta4Order newOrder, bool important)
        {
            foreach (var order in Orders)
            {
                var instrumentSink = order as IOrderSink;
                if (instrumentSink != null)
                {
                    instrumentSink.OnModifyOrder(oldOrder, newOrder, important);
                }
            }
        }

        public void OnClosedOrder(Meta4Order order)
        {
            foreach (var order_ in Orders)
            {
                var instrumentSink = order_ as IOrderSink;
                if (instrumentSink != null)
                {
                    instrumentSink.OnClosedOrder(order);
                }
            }
        }

        public void OnOrdersUpdated()
        {
            foreach (var order in Orders)
            {
                var instrumentSink = order as IOrderSink;
                if (instrumentSink != null)
                {
                    instrumentSink.OnOrdersUpdated();
                }
            }
        }
        #endregion

        public override void Cleanup()
        {
            // Reports whether the manager still has active orders before anything is torn down.
            WeakReferenceMessenger.Default.Send(new ActiveOrdersExistMessage(ordersManager.ActiveOrdersCount > 0));
            log.Debug("Cleanup called");
            // The timer is stopped before unregistering, so no further ticks read the instrument
            // provider after cleanup.
            eaEnabledTimer.Stop();
            Unsubscribe();

            ((IManager<string, IInstrumentSink>)instrumentInfoProvider).UnregisterAll((IInstrumentSink)this);
            ((IManager<string, IOrderSink>)ordersProvider).UnregisterAll((IOrderSink)this);

            base.Cleanup();
        }

        public void Dispose()
        {
        }
    }
}
