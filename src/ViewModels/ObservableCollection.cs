using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;

namespace QuadaRo.CustomTradeBar.Applications.ViewModels
{
    /// <summary>
    /// A static class to extend ObservableCollection <see ObservableCollection/>
    /// </summary>
    public static class ObservableCollection
    {
        /// <summary>
        /// Sorts the list
        /// </summary>
        /// <param name="keySelector">Key selector for LINQ OrderBy() function</param>
        /// <typeparam name="TSource">Observable collection of underlying type objects</typeparam>
        /// <typeparam name="TKey">Keys of the underlying type objects of the observable collection</typeparam>
        public static void Sort<TSource, TKey>(
            this ObservableCollection<TSource> source, System.Func<TSource, TKey> keySelector)
        {
            // ToList forces the lazy OrderBy to run before Clear; otherwise the sort would read an
            // already emptied collection. OrderBy is stable, so equal keys keep their order.
            List<TSource> tempList = source.OrderBy<TSource, TKey>(keySelector).ToList();
            // Bound views see one Reset and then one Add per item.
            source.Clear();

            foreach (TSource item in tempList)
                source.Add(item);
        }
    }
}
