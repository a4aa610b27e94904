/*
 * A read-only generic list. Outside code can count, index, test membership and enumerate, while
 * subclasses change its contents through the internal _list.
 */
using System.Collections;
using System.Collections.Generic;

namespace BlazorPlus
{
    /// <summary>
    /// read-only list; subclasses add and remove through _list
    /// </summary>
    public class PlusBaseCollection<T> : IEnumerable<T>
    {
        internal readonly List<T> _list = new List<T>();

        public int Count => _list.Count;

        /// <summary>
        /// On an empty list this gives default(T) instead of throwing.
        /// </summary>
        public T Last => _list.Count == 0 ? default : _list[_list.Count - 1];

        public T this[int index] => _list[index];

        public bool Contains(T item) => _list.Contains(item);

        public IEnumerator<T> GetEnumerator() => _list.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => _list.GetEnumerator();
    }
}
