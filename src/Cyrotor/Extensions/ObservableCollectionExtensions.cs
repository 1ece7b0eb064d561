/*
 * Sorts an ObservableCollection in place by a key, ascending or descending, keeping the same
 * instance so views bound to it stay attached.
 */
namespace Cyrotor.Extensions
{
    using System;
    using System.Collections.ObjectModel;
    using System.Linq;

    public static class ObservableCollectionExtensions
    {
        public static void Sort<TSource, TKey>(this ObservableCollection<TSource> source, Func<TSource, TKey> keySelector)
        {
            // ToList runs the sort before Clear; the lazy OrderBy would otherwise read the
            // already-emptied collection and every item would be lost. OrderBy is stable, so items
            // with equal keys keep their order.
            var ordered = source.OrderBy(keySelector).ToList();
            source.Clear();
            foreach(var item in ordered)
                source.Add(item);
        }

        public static void SortDesc<TSource, TKey>(this ObservableCollection<TSource> source, Func<TSource, TKey> keySelector)
        {
            var ordered = source.OrderByDescending(keySelector).ToList();
            // Bound views get a Reset and then one Add per item, in the new order.
            source.Clear();
            foreach(var item in ordered)
                source.Add(item);
        }
    }
}
