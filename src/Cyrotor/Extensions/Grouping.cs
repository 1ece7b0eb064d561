/*
 * An observable collection that carries a group key alongside its items, for grouped list display.
 */
namespace Cyrotor.Extensions
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    public class Grouping<TK, T> : ObservableCollection<T>
    {
        public TK Key { get; private set; }

        public Grouping(TK key, IEnumerable<T> items)
        {
            Key = key;
            // Adding through the protected Items list skips CollectionChanged notifications during
            // construction.
            foreach(var item in items)
                Items.Add(item);
        }
    }
}
