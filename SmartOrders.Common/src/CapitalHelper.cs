/*
 * Keeps an account's balance, floating profit/loss, swap and commission totals, and the latest
 * profit of each order, as pushed in by its Update methods, and derives equity and profit sums
 * from them on request. Every read and write locks one static object, so all instances serialize
 * against each other, not only against themselves. GetOrdersPnL either sums the stored profits of
 * the orders that a close order names or falls back to the account-wide total.
 */
using NLog;
using SmartOrders.MT4;
using System.Collections.Generic;
using System.Linq;

namespace SmartOrders
{
    public class CapitalHelper
    {
        static object mutex = new object();
        decimal balance; 
        decimal totalPnL; 
        decimal commissions;
        decimal swaps; 
        Dictionary<int, decimal> orderIdToProfit; 
        protected static readonly Logger log = LogManager.GetCurrentClassLogger();

        public CapitalHelper()
        {
            this.orderIdToProfit = new Dictionary<int, decimal>();
        }

        /// <summary>
        /// Writes under the lock; an existing id is overwritten rather than added twice.
        /// </summary>
        public void UpdateOrderPnL(int id, decimal currentPnL)
        {
            lock (mutex)
                orderIdToProfit[id] = currentPnL;
        }

        public void UpdateTotalPnL(decimal totalPnL)
        {
            lock (mutex)
                this.totalPnL = totalPnL;
        }

        public void UpdateTotalCosts(decimal swaps, decimal commissions)
        {
            lock (mutex)
            {
                this.swaps = swaps;
                this.commissions = commissions;
            }
        }

        public void UpdateBlance(decimal balance)
        {
            lock (mutex)
                this.balance = balance;
        }

        /// <summary>
        /// Costs are added as given, so they lower equity only when passed in negative: balance
        /// 1000, totalPnL 50, swaps -2 and commissions -3 give 1045.
        /// </summary>
        public decimal GetEquity()
        {
            lock (mutex)
                return balance + totalPnL + swaps + commissions;
        }

        public decimal GetTotalPnL()
        {
            lock (mutex)
                return totalPnL + swaps + commissions;
        }

        public decimal GetOrdersPnL(Orders.CloseOnParamOrder cop)
        {
            decimal result;

            // The sum covers specific orders only when none of the three close-all flags is set;
            // any close-all flag returns the whole-account figure, including swaps and
            // commissions.
            if (!cop.CloseAll && !cop.CloseAllMarket && cop.CloseAllPending == false)
            {
                result = 0;
                lock (mutex)
                {
                    foreach (var id in orderIdToProfit.Keys)
                    {
                        // Ids stored here but absent from OrdersToClose add nothing, and so do
                        // listed orders never reported through UpdateOrderPnL; each stored id
                        // scans the whole list.
                        if (cop.OrdersToClose.Where(o => o.Order == id).Any())
                        {
                            result += orderIdToProfit[id];
                        }
                    }
                }
            }
            else
            {
                // GetTotalPnL takes the lock itself, so this branch needs none.
                result = GetTotalPnL();
            }

            return result;
        }
    }
}
