using System.Collections.ObjectModel;

namespace SmartOrders.UI
{
    public static class ObservableCollectionExtensions
    {
        /// <summary>
        /// Extension method returning index of first element satisfying passed
        /// predicate or -1 if none.
        /// 
        /// Example of use:
        /// items.IndexOf(i=>i.Name == "Mo" &amp;&amp; i.Age > 42))
        /// 
        /// Where is LINQ's IndexOf alternative for ObservableCollection?
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="c"></param>
        /// <param name="pred"></param>
        /// <returns></returns>
        public static int IndexOf<T>(this ObservableCollection<T> c, System.Predicate<T> pred)
        {
            for (int i = 0; i < c.Count; i++)
            {
                if (pred(c[i])) return i;
            }

            return -1;
        }
    }
}
