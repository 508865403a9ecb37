/*
 * Sorts a decimal ObservableCollection ascending by copying, sorting and refilling it, so
 * observers get one Reset from Clear, followed by one Add per element.
 */
using System;
using System.Linq;
using System.Collections.ObjectModel;

namespace SmartOrders.UI.Sorters
{
    static class ObservableCollectionSorter
    {
        public static void Sort(ObservableCollection<decimal> collection)
        {
            decimal[] priceArray = collection.ToArray();

            Array.Sort(priceArray);
            collection.Clear();

            foreach (decimal price in priceArray)
            {
                collection.Add(price);
            }

        }
    }
}
