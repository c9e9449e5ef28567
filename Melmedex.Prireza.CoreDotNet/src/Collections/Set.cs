using System.Collections;
using System.Collections.Generic;

namespace Melmedex.Prireza.CoreDotNet.Collections
{
    /// <summary>
    /// An unordered collection of distinct items.
    /// </summary>
    public class Set<T> : IEnumerable<T>
    {
        private HashSet<T> _items;

        public Set()
        {
            _items = new HashSet<T>();
        }

        public Set(IEnumerable<T> items)
        {
            _items = new HashSet<T>(items);
        }

        public void Add(T item)
        {
            _items.Add(item);
        }

        public void AddMany(IEnumerable<T> items)
        {
            _items.UnionWith(items);
        }

        public bool Contains(T item)
        {
            return _items.Contains(item);
        }

        /// <summary>
        /// Returns a new set of the items of this set that are not in <paramref name="other"/>.
        /// </summary>
        public Set<T> Difference(Set<T> other)
        {
            Set<T> result = new Set<T>(_items);
            result._items.ExceptWith(other._items);
            return result;
        }

        public IEnumerator<T> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
