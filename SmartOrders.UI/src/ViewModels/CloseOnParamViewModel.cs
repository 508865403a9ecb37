/*
 * Holds the editable state of an advanced order that closes positions on a condition. It records
 * which orders to close: every order, every open order, every pending order, or a hand-picked
 * list. It records when to close them: at a set time, or when a result or equity amount crosses a
 * threshold. Orders from ordersProvider that are not yet picked fill Orders, and AddOrder and
 * RemoveOrder move entries into and out of the caller's OrdersToClose collection, then rebuild
 * that pick list. As an order and instrument sink it refreshes the pick list on order events,
 * drops picked orders that have disappeared, and recomputes CurrentValue from live profit or
 * balance.
 */
using CommunityToolkit.Mvvm.Input;
using DoM.ProxyBridge.Data;
using SmartOrders.Config;
using SmartOrders.Enums;
using SmartOrders.MT4;
using SmartOrders.Orders;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;


namespace SmartOrders.UI.ViewModels
{
    public class CloseOnParamViewModel : AdvancedOrderViewModel, IOrderSink, IInstrumentSink
    {
        private readonly IOrdersProvider ordersProvider;
        /// <summary>
        /// Used only by FormattedCurrentValue. It starts from the Polish culture but uses a space
        /// for grouping and a dot for decimals, so 12345.678 with "N2" shows as "12 345.68".
        /// </summary>
        private CultureInfo cultureInfo;
        private bool closeAll;
        private bool closeAllMarket;
        private bool closeAllPending;
        private DateTime closeTime;
        private decimal closeAmount;
        private List<OrderCondition> amountConditions;
        private ObservableCollection<CopOrderViewModel> orders;
        /// <summary>
        /// The caller passes this collection in and it is changed in place, so the caller sees
        /// every add, remove and clear done here.
        /// </summary>
        private ObservableCollection<CopOrderViewModel> ordersToClose;
        private OrderCondition amountCondition;
        private CopOrderViewModel order;
        private decimal currentValue;
        /// <summary>
        /// Last balance received through OnAggregationChanged. It stays zero until the first such
        /// call, so until then equity is only the floating profit of the orders.
        /// </summary>
        private decimal currentBalance;

        public RelayCommand<object> AddOrder { get; private set; }
        public RelayCommand<object> RemoveOrder { get; private set; }
        public RelayCommand<bool> CloseAllCommand { get; private set; }
        public RelayCommand<bool> CloseAllMarketCommand { get; private set; }
        public RelayCommand<bool> CloseAllPendingCommand { get; private set; }


        /// <summary>
        /// The steps run in this order because FillOrdersList filters against OrdersToClose and
        /// queries ordersProvider, so both must be assigned before it runs. A null ordersToClose is
        /// rejected at once.
        /// </summary>
        public CloseOnParamViewModel(IOrdersProvider ordersProvider, AdvancedOrderType advancedOrderType, ObservableCollection<CopOrderViewModel> ordersToClose)
        {
            if (ordersToClose == null)
                throw new ArgumentNullException("ordersToClose");

            cultureInfo = new CultureInfo("pl-PL");
            cultureInfo.NumberFormat.NumberGroupSeparator = " ";
            cultureInfo.NumberFormat.NumberDecimalSeparator = ".";

            this.AdvancedOrderType = advancedOrderType;
            this.OrdersToClose = ordersToClose;
            this.Orders = new ObservableCollection<CopOrderViewModel>();
            this.ordersProvider = ordersProvider;
            FillOrdersList();

            AddOrder = new RelayCommand<object>(OnAddOrder);
            RemoveOrder = new RelayCommand<object>(OnRemoveOrder);
            CloseAllCommand = new RelayCommand<bool>(OnCloseAllCommand);
            CloseAllMarketCommand = new RelayCommand<bool>(OnCloseAllMarketCommand);
            CloseAllPendingCommand = new RelayCommand<bool>(OnCloseAllPendingCommand);

            // CurrentValueName depends only on AdvancedOrderType, so one notification here is
            // enough. CurrentValue stays zero until an order or aggregation event calls
            // UpdateCurrentValue.
            RaisePropertyChanged(() => CurrentValueName);
        }

        /// <summary>
        /// The setters do not stop two close-all flags from being set together; the three command
        /// handlers switch off the other two flags. OrdersAdding and ToolTip are notified because
        /// both are derived from these flags.
        /// </summary>
        public bool CloseAll
        {
            get
            {
                return closeAll;
            }
            set
            {
                if (closeAll != value)
                {
                    closeAll = value;
                    RaisePropertyChanged(() => CloseAll);
                    RaisePropertyChanged(() => OrdersAdding);
                    RaisePropertyChanged(() => ToolTip);
                    SendContentChanged(true);
                    IsModified = true;
                }
            }
        }

        public bool CloseAllMarket
        {
            get
            {
                return closeAllMarket;
            }
            set
            {
                if (closeAllMarket != value)
                {
                    closeAllMarket = value;
                    RaisePropertyChanged(() => CloseAllMarket);
                    RaisePropertyChanged(() => OrdersAdding);
                    RaisePropertyChanged(() => ToolTip);
                    SendContentChanged(true);
                    IsModified = true;
                }
            }
        }

        public bool CloseAllPending
        {
            get
            {
                return closeAllPending;
            }
            set
            {
                if (closeAllPending != value)
                {
                    closeAllPending = value;
                    RaisePropertyChanged(() => CloseAllPending);
                    RaisePropertyChanged(() => OrdersAdding);
                    RaisePropertyChanged(() => ToolTip);
                    SendContentChanged(true);
                    IsModified = true;
                }
            }
        }

        /// <summary>
        /// True only when none of the three close-all flags is set, which is when orders may be
        /// picked one by one.
        /// </summary>
        public bool OrdersAdding
        {
            get
            {
                return !CloseAll && !CloseAllMarket && !CloseAllPending;
            }
        }

        /// <summary>
        /// Read only by CloseWhen for the CloseOnTime type.
        /// </summary>
        public DateTime CloseTime
        {
            get
            {
                return closeTime;
            }
            set
            {
                if (closeTime != value)
                {
                    closeTime = value;
                    RaisePropertyChanged(() => CloseTime);
                    RaisePropertyChanged(() => ToolTip);
                    SendContentChanged(true);
                    IsModified = true;
                }
            }
        }

        public decimal CloseAmount
        {
            get
            {
                return closeAmount;
            }
            set
            {
                if (closeAmount != value)
                {
                    closeAmount = value;
                    RaisePropertyChanged(() => CloseAmount);
                    RaisePropertyChanged(() => ToolTip);
                    SendContentChanged(true);
                    IsModified = true;
                }
            }
        }

        /// <summary>
        /// Unlike the other settings, replacing this list does not mark the order modified or
        /// update the tooltip.
        /// </summary>
        public List<OrderCondition> AmountConditions
        {
            get
            {
                return amountConditions;
            }
            set
            {
                if (amountConditions != value)
                {
                    amountConditions = value;
                    RaisePropertyChanged(() => AmountConditions);
                }
            }
        }

        public OrderCondition AmountCondition
        {
            get
            {
                return amountCondition;
            }
            set
            {
                if (amountCondition != value)
                {
                    amountCondition = value;
                    RaisePropertyChanged(() => AmountCondition);
                    RaisePropertyChanged(() => ToolTip);
                    SendContentChanged(true);
                    IsModified = true;
                }
            }
        }

        public ObservableCollection<CopOrderViewModel> Orders
        {
            get
            {
                return orders;
            }
            set
            {
                if (orders != value)
                {
                    orders = value;
                    RaisePropertyChanged(() => Orders);
                }
            }
        }

        /// <summary>
        /// The entry currently selected in the pick list. FillOrdersList resets it to the order
        /// with the lowest OrderId, or to null when the list is empty.
        /// </summary>
        public CopOrderViewModel Order
        {
            get
            {
                return order;
            }
            set
            {
                if (order != value)
                {
                    order = value;
                    RaisePropertyChanged(() => Order);
                }
            }
        }

        public ObservableCollection<CopOrderViewModel> OrdersToClose
        {
            get
            {
                return ordersToClose;
            }
            set
            {
                if (ordersToClose != value)
                {
                    ordersToClose = value;
                    RaisePropertyChanged(() => OrdersToClose);
                }
            }
        }

        /// <summary>
        /// Converts each picked order with ToMeta4Order on every read, so the result always
        /// reflects the current OrdersToClose and is never cached.
        /// </summary>
        public List<Meta4Order> MT4OrdersToClose
        {
            get
            {
                List<Meta4Order> result = new List<Meta4Order>();
                foreach (CopOrderViewModel order in OrdersToClose)
                {
                    result.Add(order.ToMeta4Order());
                }
                return result;
            }
        }

        public decimal CurrentValue
        {
            get
            {
                return currentValue;
            }
            set
            {
                if (currentValue != value)
                {
                    currentValue = value;
                    RaisePropertyChanged(() => CurrentValue);
                    RaisePropertyChanged(() => FormattedCurrentValue);
                }
            }
        }

        /// <summary>
        /// For example, -1234.5 is shown as "-1 234.50" with the culture set up in the constructor.
        /// </summary>
        public string FormattedCurrentValue
        {
            get
            {
                return CurrentValue.ToString("N2", cultureInfo);
            }
        }
        
        /// <summary>
        /// Returns a label only for the result and equity types; CloseOnTime and any other type get
        /// an empty string.
        /// </summary>
        public string CurrentValueName
        {
            get
            {
                switch (this.AdvancedOrderType)
                {
                    case AdvancedOrderType.CloseOnResult:
                        return "Wynik:";
                    case AdvancedOrderType.CloseOnEquity:
                        return "Equity:";
                    default:
                        break;
                }
                return string.Empty;
            }
        }

        public override string ToolTip
        {
            get
            {
                return string.Format("{0} {1}", CloseWhat(), CloseWhen());
            }
        }

        /// <summary>
        /// The flags are tested in turn, so if more than one is set the last match (pending) wins.
        /// With no flag set, picked orders 12 and 15 give "Zamknij zlecenia #12, #15 " with a
        /// trailing space. An empty selection gives the singular form with no ids, because count
        /// &gt; 1 is false.
        /// </summary>
        private string CloseWhat()
        {
            string result = "";
            if (closeAll)
                result = "Zamknij wszystkie zlecenia";
            if (closeAllMarket)
                result = "Zamknij wszystkie otwarte zlecenia";
            if (closeAllPending)
                result = "Zamknij wszystkie oczekujące zlecenia";
            if (!closeAll && !closeAllMarket && !closeAllPending)
            {
                int count = ordersToClose.Count;
                result = string.Format("Zamknij zleceni{0} ", count > 1 ? "a" : "e");

                string temp;
                for (int i = 0; i < count; i++)
                {
                    temp = string.Format("#{0}{1}", ordersToClose[i].OrderId, i == count - 1 ? " " : ", ");
                    result += temp;
                }
            }
            
            return result;
        }

        /// <summary>
        /// GreaterEqual selects the rising wording and any other condition selects the falling one.
        /// closeAmount is formatted with the thread's current culture, not with cultureInfo. An
        /// unhandled type yields an empty string, so the tooltip ends in a space.
        /// </summary>
        private string CloseWhen()
        {
            string result = "";
            int count = ordersToClose.Count;
            switch (this.AdvancedOrderType)
            {
                case AdvancedOrderType.CloseOnTime:
                    result = string.Format("w dniu {0:dd-MM-yyyy} o godzinie {0:HH:mm:ss}", closeTime);
                    break;
                case AdvancedOrderType.CloseOnResult:
                    result = string.Format("jeżeli wynik na {0} {1} do {2}", (closeAll || closeAllPending || closeAllMarket) ? "rachunku" : count > 1 ? "tych zleceniach" : "tym zleceniu",  amountCondition == OrderCondition.GreaterEqual ? "wzrośnie" : "spadnie", closeAmount);
                    break;
                case AdvancedOrderType.CloseOnEquity:
                    result = string.Format("jeżeli poziom equity na rachunku {0} do {1}", amountCondition == OrderCondition.GreaterEqual ? "wzrośnie" : "spadnie", closeAmount);
                    break;
                default:
                    break;
            }
            return result;
        }

        /// <summary>
        /// A new CopOrderViewModel is made for each provider order, so the Contains test depends on
        /// how that type compares for equality. An order already in OrdersToClose is left out, so
        /// no order appears in both lists.
        /// </summary>
        private void FillOrdersList()
        {
            this.Orders.Clear();
            foreach (Meta4Order order in ordersProvider.GetOrders())
            {
                var temp = new CopOrderViewModel(order);
                if (!this.OrdersToClose.Contains(temp))
                    this.Orders.Add(temp);
            }

            // The list is replaced with a new sorted collection instead of being sorted in place,
            // and the setter's Orders notification makes bindings pick it up.
            this.Orders = new ObservableCollection<CopOrderViewModel>(this.Orders.OrderBy(o => o.OrderId));
            this.Order = this.Orders.FirstOrDefault();
        }

        /// <summary>
        /// Arguments that are not a CopOrderViewModel are ignored. Any exception is logged at debug
        /// level and swallowed, so the steps after the failing one are skipped.
        /// </summary>
        private void OnRemoveOrder(object obj)
        {
            CopOrderViewModel order = obj as CopOrderViewModel;
            if (order != null)
            {
                try
                {
                    this.OrdersToClose.Remove(order);
                    SendContentChanged(true);
                    RaisePropertyChanged(() => ToolTip);
                    IsModified = true;
                    // Rebuilding puts the removed order back in the pick list. The value is
                    // recomputed because a result total depends on which orders are picked.
                    FillOrdersList();
                    UpdateCurrentValue();
                }
                catch (Exception ex)
                {
                    log.Debug(ex.Message);
                }
            }
        }

        /// <summary>
        /// This mirrors OnRemoveOrder. After the rebuild the added order leaves the pick list
        /// because OrdersToClose now contains it.
        /// </summary>
        private void OnAddOrder(object obj)
        {
            CopOrderViewModel order = obj as CopOrderViewModel;
            if (order != null)
            {
                try
                {
                    this.OrdersToClose.Add(order);
                    SendContentChanged(true);
                    RaisePropertyChanged(() => ToolTip);
                    IsModified = true;
                    FillOrdersList();
                    UpdateCurrentValue();
                }
                catch (Exception ex)
                {
                    log.Debug(ex.Message);
                }
            }
        }

        /// <summary>
        /// This handler does not set CloseAll itself. When the argument is true it empties the
        /// manual selection and refills the pick list, and in either case it switches the other two
        /// flags off. The next two handlers follow the same pattern for their own flag.
        /// </summary>
        private void OnCloseAllCommand(bool closeAll)
        {
            if (closeAll)
            {
                OrdersToClose.Clear();
                FillOrdersList();
            }

            CloseAllMarket = false;
            CloseAllPending = false;
        }

        private void OnCloseAllMarketCommand(bool closeAllMarket)
        {
            if (closeAllMarket)
            {
                OrdersToClose.Clear();
                FillOrdersList();
            }

            CloseAll = false;
            CloseAllPending = false;
        }

        private void OnCloseAllPendingCommand(bool closeAllPending)
        {
            if (closeAllPending)
            {
                OrdersToClose.Clear();
                FillOrdersList();
            }

            CloseAll = false;
            CloseAllMarket = false;
        }

        /// <summary>
        /// Only the equity and result types have a live value; for other types CurrentValue is left
        /// unchanged.
        /// </summary>
        private void UpdateCurrentValue()
        {
            switch (this.AdvancedOrderType)
            {
                case AdvancedOrderType.CloseOnEquity:
                    UpdateCurrentEquity();
                    break;
                case AdvancedOrderType.CloseOnResult:
                    UpdateCurrentProfit();
                    break;
            }
        }

        /// <summary>
        /// Any close-all flag counts every order the provider returns, including pending ones under
        /// CloseAllMarket. Otherwise only picked orders count. For example, order 1 with profit 10,
        /// swap -1 and commission -2, and order 2 with profit 5: picking only order 1 gives 7.
        /// </summary>
        private void UpdateCurrentProfit()
        {
            IEnumerable<Meta4Order> orders = ordersProvider.GetOrders();
            decimal tempCurrentValue = 0;
            foreach(Meta4Order order in orders)
            {
                if (CloseAll || CloseAllMarket || CloseAllPending || OrdersToClose.Where(o => o.OrderId == order.Order).Any())
                {
                    tempCurrentValue += order.Profit + order.Swap + order.Commission;
                }
            }
            CurrentValue = tempCurrentValue;
        }

        /// <summary>
        /// Equity ignores the selection and adds the floating result of all orders to the last
        /// balance. For example, a balance of 1000 with orders at 7 and 5 gives 1012.
        /// </summary>
        private void UpdateCurrentEquity()
        {
            IEnumerable<Meta4Order> orders = ordersProvider.GetOrders();
            decimal tempCurrentValue = 0;
            foreach (Meta4Order order in orders)
            {
                tempCurrentValue += order.Profit + order.Swap + order.Commission;
            }
            CurrentValue = currentBalance + tempCurrentValue;
        }

        /// <summary>
        /// Orders to drop are collected first and removed afterwards, because removing from
        /// OrdersToClose inside its own foreach would throw InvalidOperationException. These
        /// removals do not set IsModified or call SendContentChanged.
        /// </summary>
        private void DeleteObsoleteOrders()
        {
            IEnumerable<Meta4Order> orders = ordersProvider.GetOrders();
            List<CopOrderViewModel> ordersToDelete = new List<CopOrderViewModel>();
            foreach (CopOrderViewModel order in OrdersToClose)
            {
                if (!orders.Where(o => o.Order == order.OrderId).Any())
                {
                    ordersToDelete.Add(order);
                }
            }

            foreach (CopOrderViewModel order in ordersToDelete)
            {
                OrdersToClose.Remove(order);
            }
        }

        #region IOrderSink

        /// <summary>
        /// Only the pick list is refreshed here; CurrentValue is recomputed in OnOrdersUpdated.
        /// </summary>
        void IOrderSink.OnNewOrder(Meta4Order order)
        {
            FillOrdersList();
        }

        /// <summary>
        /// Changes flagged as not important leave the pick list as it is.
        /// </summary>
        void IOrderSink.OnModifyOrder(Meta4Order oldOrder, Meta4Order newOrder, bool important)
        {
            if (important)
            {
                FillOrdersList();
            }
        }

        void IOrderSink.OnClosedOrder(Meta4Order order)
        {
            FillOrdersList();
        }

        /// <summary>
        /// Picked orders that have gone are pruned first, so the tooltip and the profit total use
        /// only orders that still exist.
        /// </summary>
        void IOrderSink.OnOrdersUpdated()
        {
            DeleteObsoleteOrders();
            RaisePropertyChanged(() => ToolTip);
            UpdateCurrentValue();
        }
        #endregion

        #region IInstrumentSink
        /// <summary>
        /// Price, info and depth-of-market callbacks are not used by this order type.
        /// </summary>
        void IInstrumentSink.OnPriceChanged(string instrumentName, decimal bid, decimal ask, decimal spread, decimal marginRequired) { }
        void IInstrumentSink.OnInfoChanged(InstrumentInfo info) { }

        /// <summary>
        /// Only the balance is kept, for UpdateCurrentEquity; the other aggregate totals are
        /// ignored.
        /// </summary>
        void IInstrumentSink.OnAggregationChanged(decimal totalPosition, decimal totalPL, decimal totalPLWithCommission, decimal totalPipsPL, decimal totalPipsPLWithCommission, decimal totalAverage, decimal balance)
        {
            currentBalance = balance;
            UpdateCurrentValue();
        }

        void IInstrumentSink.OnDepthOfMarketChanged(OrderBookPacket orderBook) { }
        void IInstrumentSink.OnSubcribedDoMInstrument() { }
        void IInstrumentSink.OnUnsuscribedDoMInstrument(bool connectionFailed) { }
        #endregion
    }
}
