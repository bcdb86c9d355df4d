using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace QuaraRia.Model
{
    /// <summary>
    /// A group of a grouped list: its header <see cref="Key"/> and its items.
    /// </summary>
    public class Grouping<K, T> : ObservableCollection<T>
    {
        /// <summary>
        /// The items are copied into the collection, so later changes to the source are not seen.
        /// </summary>
        public Grouping(K key, IEnumerable<T> items) : base(items)
        {
            Key = key;
        }

        public K Key { get; }
    }
}
