namespace Cyrotor.Extensions
{
    public static class ObservableCollection
    {
        public static void Sort<TSource, TKey>(this System.Collections.ObjectModel.ObservableCollection<TSource> source, System.Func<TSource, TKey> keySelector)
        {
            var ordered = System.Linq.Enumerable.ToList(System.Linq.Enumerable.OrderBy(source, keySelector));
            source.Clear();
            foreach(var item in ordered)
                source.Add(item);
        }

        public static void SortDesc<TSource, TKey>(this System.Collections.ObjectModel.ObservableCollection<TSource> source, System.Func<TSource, TKey> keySelector)
        {
            var ordered = System.Linq.Enumerable.ToList(System.Linq.Enumerable.OrderByDescending(source, keySelector));
            source.Clear();
            foreach(var item in ordered)
                source.Add(item);
        }
    }
}
