/*
 * Sorts a non-generic IList of decimals into ascending order in place: it copies the elements to
 * an array, sorts the array, then clears and refills the list.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace SmartOrders.UI.Sorters
{
    internal class IListSorter
    {
        public static void Sort(IList list)
        {
            int count = list.Count;

            decimal[] array = new decimal[count];

            for (int i = 0; i < count; i++)
            {
                // Unboxing throws InvalidCastException for any element that is not a boxed
                // decimal, including null.
                array[i] = (decimal) list[i];
            }

            Array.Sort(array);

            list.Clear();

            foreach (decimal d in array)
            {
                list.Add(d);
            }
        }
    }
}
