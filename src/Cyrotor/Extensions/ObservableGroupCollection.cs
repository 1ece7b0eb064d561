/*
 * An observable collection built from an IGrouping, such as one group from a LINQ GroupBy, that
 * copies the group's elements and keeps its key as read-only.
 */
namespace Cyrotor.Extensions
{
    using System.Collections.ObjectModel;
    using System.Linq;
    
    public class ObservableGroupCollection<S, T> : ObservableCollection<T>
    {
        readonly S _key;

        /// <summary>
        /// The base constructor copies the group's elements into the collection, so later changes
        /// to the source do not show here.
        /// </summary>
        public ObservableGroupCollection(IGrouping<S, T> group) : base(group) 
        {
            _key = group.Key;
        }

        public S Key { get { return _key; } }
    }
}
