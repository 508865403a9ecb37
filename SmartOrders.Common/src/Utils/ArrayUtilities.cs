/*
 * Small array helpers: one picks elements by position, the other finds the positions where an
 * element occurs.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SmartOrders.Utils
{
    public static class ArrayUtilities
    {
        /// <summary>
        /// The result follows the order of indices and may repeat elements: ["a","b","c"].Subset(2,
        /// 0, 2) gives ["c","a","c"]; an index out of range throws.
        /// </summary>
        public static T[] Subset<T>(this T[] array, params int[] indices)
        {
            var subset = new T[indices.Length];

            for (int i = 0; i < indices.Length; i++)
            {
                subset[i] = array[indices[i]];
            }

            return subset;
        }

        /// <summary>
        /// Compares through each element's Equals, so GetIndexes(2, new[] {2, 5, 2}) gives {0, 2};
        /// a null array element throws when Equals is called on it.
        /// </summary>
        public static int[] GetIndexes<T>(T element, T[] array)
        {
            var result = new List<int>();

            if (array == null)
                throw new ArgumentNullException("array");

            for (int i = 0; i < array.Length; i++)
            {
                if (array[i].Equals(element))
                    result.Add(i);
            }

            return result.ToArray();
        }
    }
}
